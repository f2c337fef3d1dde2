/*
 * Returns through emulator.Return, then copies IFF2 into IFF1 so the saved interrupt enable state
 * comes back.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RETI : Z80Instruction
{
    public RETI()
        : base(false)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        emulator.Return(opcode);

        emulator.Interrupts.IFF1 = emulator.Interrupts.IFF2;
    }
}
