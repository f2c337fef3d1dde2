namespace TordeBex.OakIO.ZXSpectrum.Tape.Tap;

/// <summary>
/// A header block and the data block it describes.
/// </summary>
public sealed class TapBlock(TapHeader header, byte[] data)
{
    public TapHeader Header { get; } = header;

    /// <summary>
    /// The whole data block, flag and checksum included, as it goes on the tape.
    /// </summary>
    public byte[] Data { get; } = data;
}
