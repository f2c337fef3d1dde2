/*
 * Rotates A right through the carry flag: the old carry becomes bit 7 and bit 0 becomes the new
 * carry, while S, Z and P/V are kept.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RRA : Z80Instruction
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var originalA = registers.A;

        var carryInBits = emulator.Flags.C ? 0x80 : 0x00;
        // E.g. A = 0x01 with carry clear gives 0x00 and sets carry.
        var rotated = (byte)((originalA >> 1) | carryInBits);
        registers.A = rotated;

        int f = registers.F;
        f = Flags.Set.C(f, originalA.GetBit(0));
        f = Flags.Reset.HN(f);
        f = Flags.Copy.XY(f, rotated);
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }
}
