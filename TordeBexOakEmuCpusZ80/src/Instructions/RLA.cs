/*
 * Rotates A left through carry. F starts from its current value, so S, Z and PV are kept. C is
 * then set from the old bit 7, H and N are cleared, and the 3/5 bits are copied from the result.
 */
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RLA : Z80Instruction
{
    public RLA()
        : base(true)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var a = emulator.Registers.A;
        var carryIn = emulator.Flags.C;
        // Reinterpreting the bool as a byte gives 0 or 1, ready to OR into bit 0.
        var ci = Unsafe.As<bool, byte>(ref carryIn);
        // For example, A 0x80 with carry clear gives 0x00 and sets C.
        var result = unchecked((byte) (a << 1 | ci));

        emulator.Registers.A = result;

        int flags = emulator.Registers.F;
        flags = Flags.Set.C(flags, a.GetBit(7));
        flags = Flags.Reset.HN(flags);
        flags = Flags.Copy.XY(flags, result);

        emulator.Registers.F = (byte) flags;
        emulator.Flags.Modified = true;
    }
}
