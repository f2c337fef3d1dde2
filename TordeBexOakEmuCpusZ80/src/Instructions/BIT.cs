/*
 * Tests one bit of a register or memory byte without changing it and reports the outcome only
 * through F. The old C flag is carried over unchanged.
 */
using System.Diagnostics.Contracts;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class BIT() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;
        
        var bit = ((BitLiteral)opcode.Children.UnsafeFirst).Value;

        bool isSet;
        int f = registers.F;
        if (opcode.Children.UnsafeGet(1) is Register register)
        {
            byte value = registers.GetRegister(register);
            isSet = value.GetBit(bit);
            f = Flags.Copy.XY(f, value);
        }
        else
        {
            OakAsmNode memoryAddress = opcode.Children.UnsafeGet(1);
            ushort address = GetAddress(emulator, memoryAddress);
            isSet = emulator.Memory.ReadByte(address).GetBit(bit);
            // X and Y come from the high byte of the computed address when the memory operand has
            // two children; otherwise they come from the high byte of WZ, which is not changed
            // here.
            f = Flags.Copy.XY(f, memoryAddress.Children.Count == 2 ? address.MostSignificantByte() : emulator.Registers.WZ.MostSignificantByte());
        }
        
        f = Flags.Set.H(f);
        f = Flags.Reset.N(f);
        // PV and Z are both set when the tested bit is 0, and S is set only when bit 7 is tested
        // and found set.
        f = Flags.Set.PVZ(f, !isSet);
        f = Flags.Set.S(f, isSet && bit == 7);
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
