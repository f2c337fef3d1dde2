/*
 * Serializes and parses oer recordings through one shared instance registered for the "oer"
 * extension. Write emits the file header and then, for each block, a type byte, the block header
 * and the block data. ReadRecording mirrors this: it checks the header identifier, then pulls
 * blocks until the stream ends.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

/// <summary>
///     Represents the Oer file format.
/// </summary>
public sealed class OerFormat : RecordingFormat<OerFile>
{
    /// <summary>
    ///     Gets the singleton instance of the <see cref="OerFormat" /> class.
    /// </summary>
    public static readonly OerFormat Instance = new();

    private OerFormat() : base("oer")
    {
    }

    protected override void Write(OerFile file, Stream stream)
    {
        file.Header.Write(stream);

        foreach (var block in file.Blocks)
        {
            // The type byte goes first so that ReadBlocks can pick the block class before the
            // block header is parsed.
            stream.WriteByte((byte)block.Type);
            block.Header.Write(stream);
            block.Write(stream);
        }
    }

    /// <inheritdoc />
    protected override OerFile ReadRecording(Stream stream)
    {
        var header = new OerHeader(stream);
        if (!header.IsValid)
        {
            throw new InvalidOperationException("Not a valid oer file.");
        }

        // ToList drains the lazy reader at this point, so an unknown type byte throws here.
        var blocks = ReadBlocks(stream).ToList();

        return new OerFile(header, blocks);
    }

    private static IEnumerable<OerBlock> ReadBlocks(Stream stream)
    {
        while (true)
        {
            var typeByte = stream.ReadByte();
            // End of stream at a block boundary is the normal stop, so a file with only a header
            // gives no blocks.
            if (typeByte == -1)
            {
                yield break;
            }

            var blockType = (OerBlockType)(byte)typeByte;

            OerBlock block = blockType switch
            {
                OerBlockType.Snapshot => new SnapshotBlock(stream),
                OerBlockType.Recording => new RecordingBlock(stream),
                _ => throw new NotSupportedException($"The {nameof(OerBlockType)} {blockType} is not supported.")
            };

            yield return block;
        }
    }
}
