/*
 * Rotates right through carry for ShiftRotate.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RR : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        // E.g. 0x01 with carry set gives 0x80 with carry out set.
        var carryInBits = carryIn ? 0x80 : 0x00;
        carryOut = value.RightMostBit();
        return (byte)((value >> 1) | carryInBits);
    }
}
