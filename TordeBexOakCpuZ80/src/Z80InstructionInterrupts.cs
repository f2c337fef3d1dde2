/*
 * Lets callers read and set the Halted, IFF1, IFF2, IM and Interrupt values of a
 * Z80InstructionEmulator through the Z80Interrupts contract by going straight to the emulator's
 * own fields, so a change made on either side is seen by the other at once.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Pass-through view of the emulator's halt and interrupt fields, the twin of Z80StepInterrupts. It
/// has no state of its own, and the IM setter does no range check.
/// </summary>
public sealed class Z80InstructionInterrupts : Z80Interrupts
{
    /// <summary>
    /// The sole link to the emulator; every property goes through it, so one view always reflects
    /// exactly one emulator.
    /// </summary>
    private readonly Z80InstructionEmulator emulator;

    /// <summary>
    /// Nothing checks for null here; a null emulator fails with NullReferenceException at the first
    /// property access.
    /// </summary>
    internal Z80InstructionInterrupts(Z80InstructionEmulator emulator)
    {
        this.emulator = emulator;
    }

    public override bool Halted
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.halted;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.halted = value;
    }

    /// <summary>
    /// IFF1 and IFF2 are separate fields, so setting one leaves the other unchanged.
    /// </summary>
    public override bool IFF1
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.iff1;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.iff1 = value;
    }

    public override bool IFF2
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.iff2;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.iff2 = value;
    }

    public override byte IM
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.im;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.im = value;
    }

    public override bool Interrupt
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.interrupt;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.interrupt = value;
    }
}
