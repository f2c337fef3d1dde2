namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

/// <summary>
/// Type of I/O read supplied to the accurate interrupt callback.
/// </summary>
internal enum AccurateZXSpectrumIOReadKind
{
    /// <summary>
    /// An ordinary 3-cycle I/O port read.
    /// </summary>
    Port,

    /// <summary>
    /// An interrupt acknowledge 4-cycle I/O read.
    /// </summary>
    InterruptAcknowledge
}
