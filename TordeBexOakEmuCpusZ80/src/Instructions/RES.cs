/*
 * Clears the given bit, as bit 3 of 0xFF giving 0xF7.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RES : ChangeBit
{
    protected override int Perform(byte value, byte bit) => value.ResetBit(bit);
}
