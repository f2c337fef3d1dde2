/*
 * Decrement for the Crement base, subtracting one from bytes and words.
 */
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class DEC() : Crement
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override int Perform(byte value) => value - 1;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override int Perform(ushort value) => value - 1;
    
    /// <summary>
    /// N is always set. H is set when the new low nibble is 0xF and PV when the result is 0x7F, so
    /// 0x80 going to 0x7F sets both.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override int GetHNPV(byte newValue) => Flags.Set.PV(Flags.Set.H(Flags.Set.N(0), (newValue & 15) == 15), newValue == 128 - 1);
}
