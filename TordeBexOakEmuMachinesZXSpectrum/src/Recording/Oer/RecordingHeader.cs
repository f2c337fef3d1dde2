/*
 * Holds the eight-byte header of a recording block: a little-endian delta count at offset 0 and
 * the block length at offset 4.
 */
using TordeBex.OakAsm;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

public sealed class RecordingHeader : OerBlockHeader
{
    private const int Size = 8;

    public RecordingHeader(int deltaCount, int blockLength)
        : base(OerBlockType.Recording, Size)
    {
        DeltaCount       = deltaCount;
        // The block length fills bytes 4 to 7, after the four-byte delta count.
        SetInt32(4, blockLength, Endian.Little);
    }

    [SetsRequiredMembers]
    public RecordingHeader(Stream stream)
        : base(OerBlockType.Recording, Size, stream)
    {
    }

    public int DeltaCount
    {
        get => GetInt32(0, Endian.Little);
        private init => SetInt32(0, value, Endian.Little);
    }

    public override int BlockLength
    {
        get => GetInt32(4, Endian.Little);
    }
}
