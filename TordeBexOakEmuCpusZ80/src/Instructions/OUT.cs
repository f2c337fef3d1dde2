/*
 * Writes to an output port, either A to a literal port or a register to port BC. In the literal
 * form the port address puts A in the high byte and the literal in the low byte. WZ is then built
 * from the low byte of that address plus one together with A. Neither form changes the flags.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

// ReSharper disable UseRangeOperator

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class OUT : Z80Instruction
{
    public OUT()
        : base(true)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;

        if (opcode.Children.UnsafeFirst.Children.UnsafeFirst is ByteLiteral port)
        {
            var value = registers.A;
            // For example, A 0x12 and port 0xFE give address 0x12FE.
            var address = unchecked((ushort) ((value << 8) | port.Value));
            emulator.IO.Write(address, value);
            registers.WZ = ((byte) (address + 1), value).ToUInt16(); // Undocumented.
        }
        else
        {
            var register = opcode.Children.UnsafeGet(1) as Register;
            // If the second child is not a Register, zero is written.
            var value = register is not null ? emulator.Registers.GetRegister(register) : default;
            emulator.IO.Write(registers.BC, value);
            // WZ is BC plus one, wrapping 0xFFFF to 0x0000.
            registers.WZ = unchecked((ushort) (registers.BC + 1)); // Undocumented.
        }
    }
}
