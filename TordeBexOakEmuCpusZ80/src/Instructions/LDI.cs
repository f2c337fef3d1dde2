/*
 * Copies one byte from HL to DE, moves both pointers up, decrements BC, then hands the copied byte
 * to SetFlags.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class LDI : Copy
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;

        // BC is decremented last, after the copy and pointer moves.
        var value = emulator.Memory.ReadByte(registers.HL);
        emulator.Memory.WriteByte(registers.DE, value);

        registers.DE++;
        registers.HL++;
        registers.BC--;

        SetFlags(emulator, value);
    }
}
