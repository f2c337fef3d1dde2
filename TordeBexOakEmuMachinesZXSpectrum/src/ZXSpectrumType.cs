namespace TordeBex.OakEmu.Machines.ZXSpectrum;

/// <summary>
/// Type of Speccy.
/// </summary>
public enum ZXSpectrumType : byte
{
    /// <summary>
    /// The 48k Speccy.
    /// </summary>
    ZXSpectrum48k
}
