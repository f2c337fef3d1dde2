/*
 * Bitwise OR of A with the operand; Logical loads the operand, stores A and sets the flags.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class OR : Logical
{
    public OR()
        : base()
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override byte Perform(byte x, byte y) => (byte) (x | y);
}
