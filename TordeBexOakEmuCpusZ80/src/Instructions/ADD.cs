/*
 * Emulates addition without carry. The 8-bit forms add a register or byte operand into A and
 * rebuild every flag. The 16-bit forms add one register pair into the pair named by the first
 * operand. The 16-bit path starts from the current F, so S, Z and PV keep their old values and
 * only C, N, H, X and Y change.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class ADD() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        if (opcode.Children.UnsafeGet(1).Is(NodeType.Register, out Register? rightRegister))
        {
            if (rightRegister.IsPair)
            {
                var leftRegister = (Register)opcode.Children.UnsafeFirst;
                Execute16Bit(emulator, leftRegister, rightRegister);
            }
            else
            {
                Execute8Bit(emulator, emulator.Registers.GetRegister(rightRegister));
            }
        }
        else
        {
            Execute8Bit(emulator, LoadByte(emulator, opcode.Children.UnsafeGet(1)));
        }
    }

    private static void Execute8Bit(Z80Emulator emulator, byte right)
    {
        Registers registers = emulator.Registers;

        byte left = registers.A;
        // Kept in an int so the carry is visible: A=0x80 plus 0x80 gives 256, so A becomes 0 with
        // C and Z set.
        int leftPlusRight = left + right;
        var result = (byte)leftPlusRight;
        registers.A = result;
        
        int f = Flags.Take.SXY(result);
        f = Flags.Set.C(f, leftPlusRight > 255);
        f = Flags.Reset.N(f);
        f = Flags.Set.PV(f, result.DidAdditionOverflow(left, right));
        f = Flags.Set.H(f, result.DidAdditionHalfCarry(left, right));
        f = Flags.Set.Z(f, result == 0);
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }

    private static void Execute16Bit(Z80Emulator emulator, Register leftRegister, Register rightRegister)
    {
        Registers registers = emulator.Registers;

        ushort left = registers.GetRegisterPair(leftRegister);
        ushort right = registers.GetRegisterPair(rightRegister);
        
        // Example: 0xFFFF + 0x0001 is 65536 in the int, so the pair becomes 0 and C is set, while
        // Z keeps whatever it held before.
        int leftPlusRight = left + right;
        var result = (ushort)leftPlusRight;
        registers.SetRegisterPair(leftRegister, result);
        // WZ is the destination pair's value from before the add plus one.
        registers.WZ = (ushort)(left + 1);
        
        int f = registers.F;
        f = Flags.Set.C(f, leftPlusRight > 65535);
        f = Flags.Reset.N(f);
        f = Flags.Set.H(f, result.DidAdditionHalfCarry(left, right));
        f = Flags.Copy.XY(f, result.MostSignificantByte());
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
