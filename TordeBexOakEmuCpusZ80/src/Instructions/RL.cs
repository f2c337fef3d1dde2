/*
 * Rotates left through carry. Bit 7 becomes carryOut and the incoming carry fills bit 0, so 0x81
 * with carry set gives 0x03.
 */
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RL : ShiftRotate
{
    protected override byte Perform(byte value, bool carryIn, out bool carryOut)
    {
        var ci = Unsafe.As<bool, byte>(ref carryIn);
        carryOut = value.LeftMostBit();
        return unchecked((byte) (value << 1 | ci));
    }
}
