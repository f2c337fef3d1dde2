/*
 * Rotates A left by one bit, wrapping bit 7 into bit 0 and into the carry flag, while S, Z and P/V
 * keep their old values.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RLCA : Z80Instruction
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var originalA = registers.A;

        // For example, A = 0x81 becomes 0x03 with carry set.
        var rotated = (byte)((originalA << 1) | (originalA >> 7));
        registers.A = rotated;

        int f = registers.F;
        f = Flags.Set.C(f, originalA.GetBit(7));
        f = Flags.Reset.HN(f);
        f = Flags.Copy.XY(f, rotated);
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }
}
