/*
 * Enables maskable interrupts by setting both IFF1 and IFF2 at once.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class EI() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        emulator.Interrupts.IFF1 = true;
        emulator.Interrupts.IFF2 = true;
    }
}
