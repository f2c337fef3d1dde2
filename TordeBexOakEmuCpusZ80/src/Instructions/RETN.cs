/*
 * Performs the return through emulator.Return before touching the interrupt flags.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RETN : Z80Instruction
{
    public RETN()
        : base(false)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        // The flag copy comes after the return call, so it does not depend on what Return does
        // with PC or timing.
        emulator.Return(opcode);

        // https://www.smspower.org/forums/14899-SMSUENZ80EmulatorNMIImplementationAndQuestion
        // Restore IFF1 from IFF2.
        emulator.Interrupts.IFF1 = emulator.Interrupts.IFF2;
    }
}
