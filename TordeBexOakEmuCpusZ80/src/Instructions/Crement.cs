/*
 * Base for increment and decrement. Subclasses supply the 8- and 16-bit arithmetic and the H, N
 * and PV bits, and Execute routes single registers, register pairs and memory operands. Register
 * pairs change with no flag update. The 8-bit paths rebuild F from GetHNPV, keep the old carry,
 * and set Z, S, X and Y from the new value.
 */
using System.Diagnostics.Contracts;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class Crement() : Z80Instruction(shouldAdvance: true)
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected abstract int Perform(byte value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected abstract int Perform(ushort value);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected abstract int GetHNPV(byte newValue);

    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        OakAsmNode firstOperand = opcode.Children.UnsafeFirst;
        if (firstOperand.Is(NodeType.Register, out Register? register))
        {
            if (register.IsPair)
            {
                ExecuteRegisterPair(emulator, register);
            }
            else
            {
                ExecuteRegister(emulator, register);
            }
            
        }
        else
        {
            ExecuteMemory(emulator, firstOperand);
        }
    }
    
    private void ExecuteRegisterPair(Z80Emulator emulator, Register register)
    {
        Registers registers = emulator.Registers;

        // The int result is cast to ushort, so stepping past either end wraps; for example, DEC of
        // 0x0000 gives 0xFFFF.
        int value = Perform(registers.GetRegisterPair(register));
        registers.SetRegisterPair(register, (ushort)value);
    }

    private void ExecuteRegister(Z80Emulator emulator, Register register)
    {
        Registers registers = emulator.Registers;

        byte value = registers.GetRegister(register);
        // Truncating to byte gives the wrapped value: DEC of 0x00 stores 0xFF.
        var newValue = (byte)Perform(value);
        registers.SetRegister(register, newValue);
        
        SetFlags(emulator, newValue);
    }
    
    private void ExecuteMemory(Z80Emulator emulator, OakAsmNode firstChild)
    {
        ushort address = GetAddress(emulator, firstChild);
        byte value = emulator.Memory.ReadByte(address);
        var newValue = (byte)Perform(value);
        emulator.Memory.WriteByte(address, newValue);
        
        SetFlags(emulator, newValue);
    }
    
    private void SetFlags(Z80Emulator emulator, byte newValue)
    {
        Registers registers = emulator.Registers;
        
        int f = GetHNPV(newValue);
        // C is copied from F before F is overwritten, so these instructions never change the
        // carry.
        f = Flags.Copy.C(f, registers.F);
        f = Flags.Set.Z(f, newValue == 0);
        f = Flags.Copy.SXY(f, newValue);
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
