/*
 * Disables maskable interrupts by clearing both IFF1 and IFF2 together.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class DI() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        emulator.Interrupts.IFF1 = false;
        emulator.Interrupts.IFF2 = false;
    }
}
