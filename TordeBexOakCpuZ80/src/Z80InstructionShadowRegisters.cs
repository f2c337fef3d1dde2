/*
 * Forwards the four 16-bit shadow pairs to the emulator's Shadow_AF, Shadow_BC, Shadow_DE and
 * Shadow_HL members and keeps no copy of its own. Z80InstructionRegisters builds one over the same
 * emulator, so the main and shadow views read and write a single shared state.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed class Z80InstructionShadowRegisters : Z80ShadowRegisters
{
    private readonly Z80InstructionEmulator emulator;

    /// <summary>
    /// Internal, so only code in this assembly can create one; the emulator is stored without a
    /// null check.
    /// </summary>
    internal Z80InstructionShadowRegisters(Z80InstructionEmulator emulator)
    {
        this.emulator = emulator;
    }

    public override ushort AF
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.Shadow_AF;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.Shadow_AF = value;
    }

    public override ushort BC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.Shadow_BC;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.Shadow_BC = value;
    }

    public override ushort DE
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.Shadow_DE;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.Shadow_DE = value;
    }

    public override ushort HL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.Shadow_HL;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.Shadow_HL = value;
    }
}
