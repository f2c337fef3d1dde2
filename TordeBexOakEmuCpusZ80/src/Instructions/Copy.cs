/*
 * Shared flag update for single block copies: H and N are cleared, PV is set while BC is nonzero,
 * and X and Y come from bits 3 and 1 of the copied byte plus A.
 */
using System.Diagnostics.Contracts;
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class Copy() : Z80Instruction(shouldAdvance: true)
{
    protected static void SetFlags(Z80Emulator emulator, byte value)
    {
        Registers registers = emulator.Registers;
        
        int f = registers.F;
        f = Flags.Reset.HN(f);
        f = Flags.Set.PV(f, registers.BC != 0);
        // Example: byte 0x05 with A=0x05 gives 0x0A, which sets both X and Y.
        int n = value + registers.A;
        f = Flags.Set.X(f, n.GetBit(3));
        f = Flags.Set.Y(f, n.GetBit(1));
        
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
