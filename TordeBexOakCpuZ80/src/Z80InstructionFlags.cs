using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Bit view over the emulator's F register, the twin of Z80StepFlags: every getter reads the live
/// byte and every setter writes straight back. C is bit 0, N bit 1, PV bit 2, X bit 3, H bit 4, Y
/// bit 5, Z bit 6 and S bit 7.
/// </summary>
public sealed class Z80InstructionFlags : Z80Flags
{
    private readonly Z80InstructionEmulator emulator;

    internal Z80InstructionFlags(Z80InstructionEmulator emulator)
    {
        this.emulator = emulator;
    }

    public override bool C { get => Get(1); set => Set(1, value); }

    public override bool N { get => Get(2); set => Set(2, value); }

    public override bool PV { get => Get(4); set => Set(4, value); }

    public override bool X { get => Get(8); set => Set(8, value); }

    public override bool H { get => Get(16); set => Set(16, value); }

    public override bool Y { get => Get(32); set => Set(32, value); }

    public override bool Z { get => Get(64); set => Set(64, value); }

    public override bool S { get => Get(128); set => Set(128, value); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool Get(int mask) => (emulator.F & mask) != 0;

    /// <summary>
    /// Read-modify-write, so only the bit of the mask changes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Set(int mask, bool value) => emulator.F = (byte)(value ? emulator.F | mask : emulator.F & ~mask);
}
