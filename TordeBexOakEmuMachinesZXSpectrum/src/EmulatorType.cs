namespace TordeBex.OakEmu.Machines.ZXSpectrum;

/// <summary>
/// Type of emulator to create when using a <see cref="IZXSpectrumEmulatorFactory"/> to create a 
/// <see cref="IZXSpectrumEmulator"/>.
/// </summary>
public enum EmulatorType : byte
{
    /// <summary>
    /// A <see cref="BasicEmulator"/> that fast forwards when the Z80 performs IO reads and simply waits by returning the
    /// same time delta on each loop iteration when halted.
    /// </summary>
    Basic,

    /// <summary>
    /// A <see cref="FastEmulator"/> that fast forwards when the Z80 performs IO reads and jumps to the next interrupt
    /// when halted.
    /// </summary>
    Fast,

    /// <summary>
    /// An <see cref="AccurateEmulator"/> that executes one instruction at a time at the executed instruction's T-state.
    /// </summary>
    Accurate
}
