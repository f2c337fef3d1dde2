namespace TordeBex.OakIO.ZXSpectrum.Snapshot;

/// <summary>
/// The Z80 registers a snapshot holds; a class, so a machine can fill the one a file owns.
/// </summary>
public sealed class RegisterSnapshot
{
    public ushort AF { get; set; }

    public ushort BC { get; set; }

    public ushort DE { get; set; }

    public ushort HL { get; set; }

    public ushort IX { get; set; }

    public ushort IY { get; set; }

    public ushort PC { get; set; }

    public ushort SP { get; set; }

    /// <summary>
    /// I in the high byte, R in the low byte.
    /// </summary>
    public ushort IR { get; set; }

    public ShadowRegisterSnapshot Shadow { get; } = new();
}

public sealed class ShadowRegisterSnapshot
{
    public ushort AF { get; set; }

    public ushort BC { get; set; }

    public ushort DE { get; set; }

    public ushort HL { get; set; }
}
