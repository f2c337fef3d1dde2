/*
 * Only sets the emulator's halted state, with no register or flag changes.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class HALT() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode) => emulator.IsHalted = true;
}
