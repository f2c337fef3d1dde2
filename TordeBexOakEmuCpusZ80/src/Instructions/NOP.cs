/*
 * Executes as an empty step that changes no register, flag, memory or timing directly.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class NOP : Z80Instruction
{
    public NOP()
        : base(true)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
    }
}
