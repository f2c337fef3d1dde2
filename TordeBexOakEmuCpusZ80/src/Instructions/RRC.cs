/*
 * Rotates right without using the incoming carry; bit 0 wraps to bit 7 and also becomes carry out.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RRC : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        carryOut = value.RightMostBit();
        return (byte)((value >> 1) | (value << 7));
    }
}
