/*
 * Rotates A right by one bit, wrapping bit 0 into bit 7; carry, H, N, X and Y are updated while S,
 * Z and P/V stay.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RRCA : Z80Instruction
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var originalA = registers.A;

        // E.g. 0x01 becomes 0x80.
        var rotated = (byte)((originalA >> 1) | (originalA << 7));
        registers.A = rotated;

        int f = registers.F;
        f = Flags.Copy.C(f, originalA);
        f = Flags.Reset.HN(f);
        f = Flags.Copy.XY(f, rotated);
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }
}
