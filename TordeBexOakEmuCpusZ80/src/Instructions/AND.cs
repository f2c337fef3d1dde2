using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

/// <summary>
/// Bitwise AND with A; Logical is given H, so H is set and C and N are cleared.
/// </summary>
public sealed class AND() : Logical(Flags.Masks.H)
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override byte Perform(byte x, byte y) => (byte)(x & y);
}
