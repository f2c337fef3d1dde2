/*
 * Swaps BC, DE and HL with their shadow copies in one step, leaving AF and its shadow alone.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class EXX() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;

        (registers.BC, registers.Shadow.BC) = (registers.Shadow.BC, registers.BC);
        (registers.DE, registers.Shadow.DE) = (registers.Shadow.DE, registers.DE);
        (registers.HL, registers.Shadow.HL) = (registers.Shadow.HL, registers.HL);
    }
}
