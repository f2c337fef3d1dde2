/*
 * Arithmetic right shift: bit 7 is kept and bit 0 becomes carry; e.g. 0x81 gives 0xC0 with carry
 * out set.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SRA : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        carryOut = value.RightMostBit();
        var signExtension = value & 0x80;
        return (byte)((value >> 1) | signExtension);
    }
}
