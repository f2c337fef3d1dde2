using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

/// <summary>
/// The constant given to Logical is not explained here; AND passes only the bitwise operation.
/// </summary>
public sealed class AND() : Logical(16)
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override byte Perform(byte x, byte y) => (byte)(x & y);
}
