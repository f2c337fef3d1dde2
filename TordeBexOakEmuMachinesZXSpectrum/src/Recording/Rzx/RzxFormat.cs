/*
 * Parses RZX recordings through one shared instance for the "rzx" extension, and writing always
 * throws. Reading checks the header identifier, then reads blocks, each introduced by a type byte,
 * until the stream ends. Only creator information blocks are recognised, and any other type stops
 * the read with NotSupportedException.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

/// <summary>
///     Represents the RZX file format.
/// </summary>
public sealed class RzxFormat : RecordingFormat<RzxFile>
{
    /// <summary>
    ///     Gets the singleton instance of the <see cref="RzxFormat" /> class.
    /// </summary>
    public static readonly RzxFormat Instance = new();

    private RzxFormat() : base("rzx")
    {
    }

    /// <inheritdoc />
    protected override RecordingFile ReadRecording(Stream stream)
    {
        var header = ReadHeader(stream);

        var blocks = new List<RzxBlock>();
        // AddRange enumerates the lazy reader fully, so all parsing and its errors happen before
        // the file is built.
        blocks.AddRange(ReadBlocks(stream));

        return new RzxFile(header, blocks);
    }

    private static IEnumerable<RzxBlock> ReadBlocks(Stream stream)
    {
        while (true)
        {
            var typeByte = stream.ReadByte();
            // End of stream at a block boundary is the normal stop, so a header alone gives an
            // empty block list.
            if (typeByte == -1)
            {
                yield break;
            }

            var blockType = (RzxBlockType)(byte)typeByte;

            var block = blockType switch
            {
                RzxBlockType.CreatorInformation => new CreatorInformationBlock(stream),
                _ => throw new NotSupportedException($"The block type {blockType} is not supported.")
            };

            yield return block;
        }
    }

    private static RzxHeader ReadHeader(Stream stream)
    {
        var header = new RzxHeader(stream);
        if (!header.IsValid)
        {
            throw new IOException("Not a valid RZX file.");
        }

        return header;
    }

    /// <inheritdoc />
    protected override void Write(RzxFile file, Stream stream) => throw new NotSupportedException();
}
