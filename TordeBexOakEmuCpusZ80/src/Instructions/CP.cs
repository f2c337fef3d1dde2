/*
 * Compares A with a register or byte operand by subtracting without storing the difference, so A
 * is kept and only F changes.
 */
using System.Diagnostics.Contracts;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class CP() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        OakAsmNode right = opcode.Children.UnsafeFirst;
        if (right.Is(NodeType.Register, out Register? rightRegister))
        {
            Execute(emulator, emulator.Registers.GetRegister(rightRegister));
        }
        else
        {
            Execute(emulator, LoadByte(emulator, right));
        }
    }

    private static void Execute(Z80Emulator emulator, byte right)
    {
        Registers registers = emulator.Registers;
        byte left = registers.A;
        var result = (byte)(left - right);
        
        // X and Y are copied from the operand, not from the difference.
        int f = Flags.Take.XY(right);
        // C marks an unsigned borrow. For example, A=0x10 against 0x20 leaves 0xF0, so C and S are
        // set and Z is clear.
        f = Flags.Set.C(f, left < right);
        f = Flags.Set.N(f);
        f = Flags.Set.PV(f, result.DidSubtractionOverflow(left, right));
        f = Flags.Set.H(f, result.DidSubtractionHalfBorrow(left, right));
        f = Flags.Set.Z(f, result == 0);
        f = Flags.Set.S(f, result.SignBit());
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
