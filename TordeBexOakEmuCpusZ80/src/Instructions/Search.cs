/*
 * Holds the flag logic shared by the compare-and-search instructions. It updates H, N, P/V, S, Z
 * and the X/Y bits from A minus a memory byte, starting from the current F so carry keeps its
 * value.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class Search(bool shouldAdvance = true) : Z80Instruction(shouldAdvance)
{
    protected static void SetFlags(Z80Emulator emulator, byte left, byte right, byte result, bool willAdvance = true)
    {
        var registers = emulator.Registers;
        int flags = registers.F;
        var halfBorrow = result.DidSubtractionHalfBorrow(left, right);
        flags = Flags.Set.H(flags, halfBorrow);
        flags = Flags.Set.N(flags);
        // Reads BC as the caller left it; SearchRepeat decrements BC before calling this.
        flags = Flags.Set.PV(flags, registers.BC != 0);
        flags = Flags.Set.S(flags, result.SignBit());
        flags = Flags.Set.Z(flags, result == 0);

        if (willAdvance)
        {
            // Docs say these flags are being copied from A but seems the same as ED-A0/A2/AA, i.e. as long as an increment/decrement doesn't happen.
            var wide = result - (halfBorrow ? 1 : 0);
            // E.g. result 0x0A with a half-borrow gives 0x09, so X from bit 3 is 1 and Y from bit
            // 1 is 0.
            flags = Flags.Set.X(flags, wide.GetBit(3));
            flags = Flags.Set.Y(flags, wide.GetBit(1));
        }
        else
        {
            flags = Flags.Set.X(flags, registers.PC.GetBit(11));
            flags = Flags.Set.Y(flags, registers.PC.GetBit(13));
        }

        registers.F = (byte)flags;
        emulator.Flags.Modified = true;
    }
}
