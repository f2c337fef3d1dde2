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

    public override bool C { get => Get(CPU_C); set => Set(CPU_C, value); }

    public override bool N { get => Get(CPU_N); set => Set(CPU_N, value); }

    public override bool PV { get => Get(CPU_P); set => Set(CPU_P, value); }

    public override bool X { get => Get(CPU_X); set => Set(CPU_X, value); }

    public override bool H { get => Get(CPU_H); set => Set(CPU_H, value); }

    public override bool Y { get => Get(CPU_Y); set => Set(CPU_Y, value); }

    public override bool Z { get => Get(CPU_Z); set => Set(CPU_Z, value); }

    public override bool S { get => Get(CPU_S); set => Set(CPU_S, value); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool Get(int mask) => (emulator.F & mask) != 0;

    /// <summary>
    /// Read-modify-write, so only the bit of the mask changes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Set(int mask, bool value) => emulator.F = (byte)(value ? emulator.F | mask : emulator.F & ~mask);
}
