/*
 * Inverts every bit of A, for example 0x5A to 0xA5. Sets H and N, copies X and Y from the new A,
 * and leaves the other flags alone.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class CPL() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;

        var a = (byte)~registers.A;
        registers.A = a;

        int f = registers.F;
        f = Flags.Set.HN(f);
        f = Flags.Copy.XY(f, a);
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
