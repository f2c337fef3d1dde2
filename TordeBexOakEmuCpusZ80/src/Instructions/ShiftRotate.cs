/*
 * Shared driver for the shift and rotate instructions. Execute reads the operand from a register
 * or from memory, passes it with the current carry to the subclass's Perform, writes the result
 * back and rebuilds F from it.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class ShiftRotate : Z80Instruction
{
    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;

        if (opcode.Children.UnsafeFirst is Register register)
        {
            registers.SetRegister(register, Execute(emulator, registers.GetRegister(register)));
        }
        else
        {
            var address = GetAddress(emulator, opcode.Children.UnsafeFirst);
            var result = Execute(emulator, emulator.Memory.ReadByte(address));
            emulator.Memory.WriteByte(address, result);

            // Also handle the undocumented versions that load the value into a register too.
            if (opcode.Children.Count > 1 && opcode.Children.UnsafeGet(1) is Register undocumentedRegister)
            {
                registers.SetRegister(undocumentedRegister, result);
            }
        }
    }

    private byte Execute(Z80Emulator emulator, byte value)
    {
        // The current carry is always passed in; RR uses it, and the other shown shifts and
        // rotates ignore it.
        var result = Perform(value, emulator.Flags.C, out var carryOut);

        // F is rebuilt from the result rather than from the old F, so H and N come out clear,
        // carry comes from Perform and P/V from parity.
        var f = Flags.Take.SXY(result);
        f = Flags.Set.C(f, carryOut);
        f = Flags.Set.PV(f, result.Parity());
        f = Flags.Set.Z(f, result == 0);
        emulator.Registers.F = (byte)f;

        emulator.Flags.Modified = true;

        return result;
    }

    protected abstract byte Perform(byte value, bool carryIn, out bool carryOut);
}
