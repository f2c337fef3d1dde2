/*
 * Subtracts an operand and the carry flag from A, or a register pair and the carry from HL, and
 * rebuilds the flags from the result. Execute picks the path from the second operand: a register
 * pair goes to the 16-bit path, while a single register or any other operand, such as a literal or
 * a memory reference read through LoadByte, goes to the 8-bit path.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SBC : Z80Instruction
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var rightArgument = opcode.Children.UnsafeGet(1);

        if (rightArgument.Is<Register>(out var rightRegister))
        {
            if (rightRegister.IsPair)
            {
                Execute16Bit(emulator, rightRegister);
            }
            else
            {
                Execute8Bit(emulator, emulator.Registers.GetRegister(rightRegister));
            }
        }
        else
        {
            Execute8Bit(emulator, LoadByte(emulator, rightArgument));
        }
    }

    private static void Execute8Bit(Z80Emulator emulator, byte right)
    {
        var registers = emulator.Registers;
        var left = registers.A;
        var carry = emulator.Flags.C ? 1 : 0;
        // Computed in int so a borrow shows as a negative value; e.g. A = 0x00, right = 0x00 with
        // carry set gives -1, result 0xFF and carry set.
        var wide = left - right - carry;
        var result = (byte)wide;
        registers.A = result;

        var f = Flags.Take.SXY(result);
        f = Flags.Set.C(f, wide < 0);
        f = Flags.Set.N(f);
        f = Flags.Set.PV(f, result.DidSubtractionOverflow(left, right));
        f = Flags.Set.H(f, result.DidSubtractionHalfBorrow(left, right));
        f = Flags.Set.Z(f, result == 0);
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }

    private static void Execute16Bit(Z80Emulator emulator, Register rightRegister)
    {
        var registers = emulator.Registers;
        var left = registers.HL;
        var right = registers.GetRegisterPair(rightRegister);
        var carry = emulator.Flags.C ? 1 : 0;
        // Same int approach as the 8-bit path: HL = 0x0000, pair = 0x0001 and no carry give -1, so
        // HL becomes 0xFFFF with carry set.
        var wide = left - right - carry;
        var result = (ushort)wide;
        registers.HL = result;
        registers.WZ = (ushort)(left + 1);

        // F starts with only N set and every other flag is set below, so nothing from the old F is
        // kept.
        int f = Flags.Masks.N;
        f = Flags.Set.C(f, wide < 0);
        f = Flags.Set.H(f, result.DidSubtractionHalfBorrow(left, right));
        f = Flags.Set.PV(f, result.DidSubtractionOverflow(left, right));
        f = Flags.Set.S(f, result.SignBit());
        f = Flags.Set.Z(f, result == 0);
        f = Flags.Copy.XY(f, result.MostSignificantByte());
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }
}
