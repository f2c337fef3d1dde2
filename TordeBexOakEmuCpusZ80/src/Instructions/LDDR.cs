/*
 * Gives CopyRepeat a step that moves DE and HL down by one, for a backward repeating copy.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class LDDR : CopyRepeat
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void UpdateDEAndHL(Registers registers)
    {
        registers.DE--;
        registers.HL--;
    }
}
