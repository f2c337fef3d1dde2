using System.IO.Compression;
using System.Text;
using TordeBex.OakAsm.IO;
using ReadOnlyListStream = TordeBex.OakAsm.ReadOnlyListStream;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

/// <summary>
///     Represents an oer block containing a recording.
/// </summary>
public sealed class RecordingBlock : OerBlock<RecordingHeader>
{
    internal RecordingBlock(Stream stream) : base(new RecordingHeader(stream), stream)
    {
    }

    private RecordingBlock(RecordingHeader header, IReadOnlyList<byte> data) : base(header, data)
    {
    }

    /// <summary>
    ///     Gets the recording deltas.
    /// </summary>
    public IEnumerable<RecordingDelta> Deltas
    {
        // Decompresses on each enumeration and reads exactly the DeltaCount 64-bit values; if the
        // data ends sooner the reader throws.
        get
        {
            using var stream = new ReadOnlyListStream(Data);
            using var brotli = new BrotliStream(stream, CompressionMode.Decompress, true);
            using var reader = new BinaryReader(brotli, Encoding.Default, true);

            for (var i = 0; i < Header.DeltaCount; i++)
            {
                var raw = reader.ReadUInt64();
                yield return new RecordingDelta(raw);
            }
        }
    }

    /// <summary>
    ///     Creates a <see cref="RecordingBlock" /> from a <see cref="ZXSpectrumRecording" />.
    /// </summary>
    /// <param name="recording">
    ///     The recording.
    /// </param>
    /// <returns>
    ///     The created <see cref="RecordingBlock" />.
    /// </returns>
    public static RecordingBlock Create(ZXSpectrumRecording recording) => Create(recording.Deltas);

    /// <summary>
    ///     Creates a <see cref="RecordingBlock" /> from a collection of deltas.
    /// </summary>
    /// <param name="deltas">
    ///     The deltas.
    /// </param>
    /// <returns>
    ///     The created <see cref="RecordingBlock" />.
    /// </returns>
    public static RecordingBlock Create(IEnumerable<RecordingDelta> deltas)
    {
        using var block = new MemoryStream();
        // The count is taken while compressing, so the deltas are enumerated only once.
        var numberOfDeltas = Compress(deltas, block);

        // The Brotli stream is disposed inside Compress, so the output is complete before it is
        // copied out here.
        var compressed = block.ToArray();

        // The header stores the delta count and the compressed length, which a reader needs to
        // read back the block.
        return new RecordingBlock(new RecordingHeader(numberOfDeltas, compressed.Length), compressed);
    }

    private static int Compress(IEnumerable<RecordingDelta> deltas, Stream output)
    {
        // The output stream is left open so the caller can read the compressed bytes after the
        // Brotli stream is disposed.
        using var stream = new BrotliStream(output, CompressionLevel.SmallestSize, true);
        using var writer = new BinaryWriter(stream, Encoding.Default, true);

        var count = 0;
        foreach (var delta in deltas)
        {
            writer.Write(delta.Value);
            count++;
        }

        return count;
    }
}
