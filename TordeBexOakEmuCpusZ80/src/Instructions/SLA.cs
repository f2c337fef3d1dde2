/*
 * Shifts left for ShiftRotate, with bit 7 becoming carry and bit 0 becoming zero; e.g. 0x81 gives
 * 0x02.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SLA : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        carryOut = value.LeftMostBit();
        return (byte)(value << 1);
    }
}
