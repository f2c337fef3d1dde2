/*
 * Inverts the carry flag, moves the old carry into H and clears N, leaving S, Z and PV as they
 * were.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class CCF() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;
        int f = registers.F;
        bool cSet = emulator.Flags.C;
        f = Flags.Set.C(f, !cSet);
        f = Flags.Set.H(f, cSet);
        f = Flags.Reset.N(f);
        // X and Y come from (Q ^ F) | A, with F still holding its value from before this
        // instruction.
        f = Flags.Copy.XY(f, registers.Q ^ registers.F | registers.A);
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
