/*
 * Gives CopyRepeat a step that moves DE and HL up by one, for a forward repeating copy.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class LDIR : CopyRepeat
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void UpdateDEAndHL(Registers registers)
    {
        registers.DE++;
        registers.HL++;
    }
}
