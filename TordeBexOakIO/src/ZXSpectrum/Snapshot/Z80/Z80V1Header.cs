namespace TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;

/// <summary>
/// The fields of the 30-byte header every Z80 snapshot starts with that a machine restores.
/// </summary>
public sealed class Z80V1Header
{
    public RegisterSnapshot Registers { get; } = new();

    public bool IFF1 { get; set; }

    public bool IFF2 { get; set; }

    /// <summary>
    /// 0, 1 or 2.
    /// </summary>
    public byte InterruptMode { get; set; }

    /// <summary>
    /// 0 to 7, the Spectrum colour number.
    /// </summary>
    public byte BorderColour { get; set; }
}
