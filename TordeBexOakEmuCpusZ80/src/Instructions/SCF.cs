/*
 * Sets carry and clears H and N; S, Z and P/V stay as they were.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SCF : Z80Instruction
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;

        int f = registers.F;
        f = Flags.Set.C(f);
        f = Flags.Reset.HN(f);
        // Precedence makes this (Q ^ F) | A, where F still holds its value from before this
        // instruction.
        f = Flags.Copy.XY(f, registers.Q ^ registers.F | registers.A);
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }
}
