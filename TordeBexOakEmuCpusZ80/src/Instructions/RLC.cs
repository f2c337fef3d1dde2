/*
 * Rotates left with bit 7 wrapping to bit 0 and to carryOut, as 0x81 giving 0x03.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RLC : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        carryOut = value.LeftMostBit();
        return unchecked((byte) (value << 1 | value >> 7));
    }
}
