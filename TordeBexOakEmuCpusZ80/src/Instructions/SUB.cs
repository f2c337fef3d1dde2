/*
 * Subtracts an 8-bit operand from A and rebuilds every flag from the result. A register operand is
 * read directly, and anything else, such as a literal or a memory reference, is read through
 * LoadByte.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SUB : Z80Instruction
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        if (opcode.Children.UnsafeFirst is Register rightRegister)
        {
            Execute8Bit(emulator, emulator.Registers.GetRegister(rightRegister));
        }
        else
        {
            Execute8Bit(emulator, LoadByte(emulator, opcode.Children.UnsafeFirst));
        }
    }

    private static void Execute8Bit(Z80Emulator emulator, byte right)
    {
        var registers = emulator.Registers;
        var left = registers.A;
        var result = (byte)(left - right);
        registers.A = result;

        var f = Flags.Take.SXY(result);
        // A borrow happens exactly when right exceeds left; e.g. A = 0x05 and right = 0x07 give
        // 0xFE with carry set.
        f = Flags.Set.C(f, left < right);
        f = Flags.Set.N(f);
        f = Flags.Set.PV(f, result.DidSubtractionOverflow(left, right));
        f = Flags.Set.H(f, result.DidSubtractionHalfBorrow(left, right));
        f = Flags.Set.Z(f, result == 0);
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }
}
