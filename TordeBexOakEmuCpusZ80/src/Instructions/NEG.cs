/*
 * Negates A as zero minus A and sets flags as a subtraction. N is always set, C is set unless A
 * was 0, and overflow is set only for 0x80.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class NEG : Z80Instruction
{
    public NEG()
        : base(true)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var value = registers.A;
        var result = unchecked((byte) -value);

        registers.A = result;

        int flags = Flags.Masks.N;
        flags = Flags.Set.C(flags, value != 0);
        // H is bit 4 of value XOR result. For example, A 0x01 gives 0xFF, and 0x01 XOR 0xFF is
        // 0xFE with bit 4 set, so H is set.
        flags = Flags.Set.H(flags, ((value ^ result) & 0b0001_0000) != 0);
        flags = Flags.Set.PV(flags, value == 0x80);
        flags = Flags.Set.Z(flags, result == 0x00);
        flags = Flags.Copy.SXY(flags, result);

        registers.F = (byte) flags;
        emulator.Flags.Modified = true;
    }
}
