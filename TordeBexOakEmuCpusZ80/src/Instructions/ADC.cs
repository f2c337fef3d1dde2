/*
 * Emulates add-with-carry into A or HL. Execute sends a register-pair source to the 16-bit path. A
 * single register, or any other operand read through LoadByte, goes to the 8-bit path. Each path
 * adds the carry flag, writes the truncated sum back and rebuilds F from scratch, so no earlier
 * flag value survives.
 */
using System.Diagnostics.Contracts;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class ADC() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        // Only the second child is read, and whether it is a pair decides between A and HL as the
        // destination.
        if (opcode.Children.UnsafeGet(1).Is(NodeType.Register, out Register? rightRegister))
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
            Execute8Bit(emulator, LoadByte(emulator, opcode.Children.UnsafeGet(1)));
        }
    }

    private static void Execute8Bit(Z80Emulator emulator, byte right)
    {
        Registers registers = emulator.Registers;

        byte left = registers.A;
        // The sum is held in an int so a carry out of bit 7 stays visible. For example, A=0xFF
        // with source 0x00 and C=1 gives 256, which stores 0 in A and sets both C and Z.
        int leftPlusRightPlusCarry = left + right + (emulator.Flags.C ? 1 : 0);
        var result = (byte)leftPlusRightPlusCarry;
        registers.A = result;
        
        int f = Flags.Take.SXY(result);
        f = Flags.Set.C(f, leftPlusRightPlusCarry > 255);
        f = Flags.Reset.N(f);
        f = Flags.Set.PV(f, result.DidAdditionOverflow(left, right));
        f = Flags.Set.H(f, result.DidAdditionHalfCarry(left, right));
        f = Flags.Set.Z(f, result == 0);
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
    
    private static void Execute16Bit(Z80Emulator emulator, Register rightRegister)
    {
        ushort hl = emulator.Registers.HL;
        ushort right = emulator.Registers.GetRegisterPair(rightRegister);
        int left = hl + right + (emulator.Flags.C ? 1 : 0);
        var result = (ushort)left;
        emulator.Registers.HL = result;
        // WZ takes the HL value from before the add plus one, not the result.
        emulator.Registers.WZ = (ushort)(hl + 1);
        
        // X and Y come from the high byte of the result, while S and Z are judged on all 16 bits.
        int f = Flags.Take.XY(result.MostSignificantByte());
        f = Flags.Set.C(f, left > 65535);
        f = Flags.Reset.N(f);
        f = Flags.Set.PV(f, result.DidAdditionOverflow(hl, right));
        f = Flags.Set.H(f, result.DidAdditionHalfCarry(hl, right));
        f = Flags.Set.S(f, result.SignBit());
        f = Flags.Set.Z(f, result == 0);
        emulator.Registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
