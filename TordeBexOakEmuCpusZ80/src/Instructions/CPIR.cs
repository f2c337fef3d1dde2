/*
 * Repeating search variant whose HL/WZ step is a wrapping increment, so 0xFFFF becomes 0x0000.
 */
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class CPIR() : SearchRepeat
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override ushort UpdateHLOrMEMPTR(ushort value) => (ushort)(value + 1);
}
