/*
 * Logical right shift: bit 7 ends clear and bit 0 becomes carry; e.g. 0x81 gives 0x40.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SRL : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        carryOut = value.RightMostBit();
        return (byte)((value >> 1) & 0x7f);
    }
}
