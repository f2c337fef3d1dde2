/*
 * Supplies ChangeBit with the operation that sets the given bit of a byte.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class SET : ChangeBit
{
    protected override int Perform(byte value, byte bit) => value.SetBit(bit);
}
