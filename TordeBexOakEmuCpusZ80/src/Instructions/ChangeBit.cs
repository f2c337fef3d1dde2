/*
 * Base for instructions that rewrite one bit of a register or memory byte. Subclasses supply
 * Perform, and Execute picks the target from the second operand. No flags are touched on any path.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class ChangeBit() : Z80Instruction(shouldAdvance: true)
{
    protected abstract int Perform(byte value, byte bit);

    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        // The first operand holds the bit number as a BitLiteral.
        var bitLiteral = opcode.Children.UnsafeFirst.UnsafeAs<BitLiteral>();
        if (opcode.Children.UnsafeGet(1) is Register register)
        {
            ExecuteRegister(emulator, register, bitLiteral.Value);
        }
        else
        {
            ExecuteMemory(emulator, opcode, bitLiteral.Value);
        }
    }
    
    private void ExecuteRegister(Z80Emulator emulator, Register register, byte bit)
    {
        Registers registers = emulator.Registers;

        byte value = registers.GetRegister(register);
        // Perform returns an int, and only its low byte is stored.
        var result = (byte)Perform(value, bit);
        registers.SetRegister(register, result);
    }
    
    private void ExecuteMemory(Z80Emulator emulator, Opcode opcode, byte bit)
    {
        ushort address = GetAddress(emulator, opcode.Children.UnsafeGet(1));
        byte value = emulator.Memory.ReadByte(address);
        var result = (byte)Perform(value, bit);
        emulator.Memory.WriteByte(address, result);
        Registers registers = emulator.Registers;
        // A third register operand receives a copy of the byte written to memory; without one,
        // only memory changes.
        if (opcode.Children.Count > 2 && opcode.Children.UnsafeGet(2).Is(NodeType.Register, out Register? copy))
        {
            registers.SetRegister(copy, result);
        }
    }
}
