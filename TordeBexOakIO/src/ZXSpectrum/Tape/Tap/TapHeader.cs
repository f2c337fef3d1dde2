using static System.Buffers.Binary.BinaryPrimitives;

namespace TordeBex.OakIO.ZXSpectrum.Tape.Tap;

/// <summary>
/// The 19 bytes of a TAP header block as saved by the ROM: flag 0, type, ten-character name, data
/// length, two parameters and the checksum.
/// </summary>
public sealed class TapHeader
{
    internal const int Length = 19;

    public TapHeader(byte[] data)
    {
        Data = data;
    }

    /// <summary>
    /// The whole block, flag and checksum included, as it goes on the tape.
    /// </summary>
    public byte[] Data { get; }

    public TapType Type => (TapType)Data[1];

    /// <summary>
    /// The start address of a <see cref="TapType.Code"/> block; the autostart line of a program.
    /// </summary>
    public ushort Parameter1 => ReadUInt16LittleEndian(Data.AsSpan(14));
}
