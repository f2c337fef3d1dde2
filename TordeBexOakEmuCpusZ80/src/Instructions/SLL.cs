/*
 * Shifts left like SLA but forces bit 0 to 1; e.g. 0x81 gives 0x03 with carry out set.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SLL : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        carryOut = value.LeftMostBit();
        return (byte)((value << 1) | 1);
    }
}
