/*
 * Repeating search variant whose HL/WZ step is a wrapping decrement, so 0x0000 becomes 0xFFFF.
 */
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class CPDR() : SearchRepeat
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override ushort UpdateHLOrMEMPTR(ushort value) => (ushort)(value - 1);
}
