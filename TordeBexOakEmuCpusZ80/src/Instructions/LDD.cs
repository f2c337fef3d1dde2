/*
 * Copies one byte from HL to DE, moves both pointers down, decrements BC, then hands the copied
 * byte to SetFlags.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class LDD : Copy
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;

        // The read comes before the write, so overlapping HL and DE still copy the original byte.
        var value = emulator.Memory.ReadByte(registers.HL);
        emulator.Memory.WriteByte(registers.DE, value);

        registers.DE--;
        registers.HL--;
        registers.BC--;

        SetFlags(emulator, value);
    }
}
