/*
 * Turns a TZX byte stream into a TzxFile. Read checks the signature, then reads one ID byte at a
 * time until the stream ends. For each ID, ReadBlock reads that block's fields in file order
 * through a BinaryReader over the same stream, so ID reads and field reads share one position.
 * ReadData takes payloads from the base stream, and ReadUInt24 builds the 24-bit lengths. Only
 * reading is done; Write throws.
 */
using System.Text;

namespace TordeBex.OakIO.ZXSpectrum.Tape.Tzx;

/// <summary>
/// Reads TZX files: the signature "ZXTape!", 0x1A and the version, then blocks, each an ID byte
/// and its fields (little-endian). Block IDs other than <see cref="TzxBlockType"/> are refused.
/// </summary>
public sealed class TzxFormat : FileFormat<TzxFile>
{
    private static readonly byte[] Signature = "ZXTape!\x1A"u8.ToArray();

    public static TzxFormat Instance { get; } = new();

    private TzxFormat() : base("tzx")
    {
    }

    public override TzxFile Read(Stream stream)
    {
        // Takes the signature and the two version bytes, so the first block ID comes next; only
        // the signature is compared.
        if (!stream.ReadExactly(Signature.Length + 2).AsSpan(0, Signature.Length).SequenceEqual(Signature))
        {
            throw new InvalidDataException("The file is not a TZX file.");
        }

        using BinaryReader reader = new(stream, Encoding.ASCII, true);
        List<TzxBlock> blocks = [];
        // ReadByte gives -1 at end of stream, which ends the loop, so a tape with no blocks reads
        // as an empty list. Any byte is cast to TzxBlockType, and unknown ones reach the default
        // case.
        while (stream.ReadByte() is var id and >= 0)
        {
            blocks.Add(ReadBlock(reader, (TzxBlockType)id));
        }

        return new TzxFile(blocks);
    }

    public override void Write(TzxFile file, Stream stream) => throw new NotSupportedException("Writing TZX files is not supported.");

    private static TzxBlock ReadBlock(BinaryReader reader, TzxBlockType type)
    {
        switch (type)
        {
            case TzxBlockType.StandardSpeedData:
            {
                StandardSpeedDataHeader header = new(reader.ReadUInt16());
                return new StandardSpeedDataBlock(header, ReadData(reader, reader.ReadUInt16()));
            }
            case TzxBlockType.TurboSpeedData:
            {
                // C# evaluates arguments left to right, so these reads fill the parameters in file
                // order.
                TurboSpeedDataHeader header = new(reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadByte(), reader.ReadUInt16());
                return new TurboSpeedDataBlock(header, ReadData(reader, ReadUInt24(reader)));
            }
            case TzxBlockType.PureTone:
                return new PureToneBlock(new PureToneHeader(reader.ReadUInt16(), reader.ReadUInt16()));
            case TzxBlockType.PulseSequence:
                // ToArray runs the reads now. A lazy sequence would read the words later, after
                // the next block had moved the stream.
                return new PulseSequenceBlock(Enumerable.Range(0, reader.ReadByte()).Select(_ => reader.ReadUInt16()).ToArray());
            case TzxBlockType.PureData:
            {
                PureDataHeader header = new(reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadByte(), reader.ReadUInt16());
                return new PureDataBlock(header, ReadData(reader, ReadUInt24(reader)));
            }
            case TzxBlockType.Pause:
                return new PauseBlock(new PauseHeader(reader.ReadUInt16()));
            case TzxBlockType.GroupStart:
                // A length byte, then the name, which is dropped.
                ReadData(reader, reader.ReadByte());
                return new GroupStartBlock();
            case TzxBlockType.GroupEnd:
                return new GroupEndBlock();
            case TzxBlockType.LoopStart:
                return new LoopStartBlock(new LoopStartHeader(reader.ReadUInt16()));
            case TzxBlockType.LoopEnd:
                return new LoopEndBlock();
            case TzxBlockType.StopTheTapeIf48K:
                // A block length, always zero.
                ReadData(reader, reader.ReadInt32());
                return new StopTheTapeIf48KBlock();
            case TzxBlockType.TextDescription:
                ReadData(reader, reader.ReadByte());
                return new TextDescriptionBlock();
            case TzxBlockType.ArchiveInfo:
                ReadData(reader, reader.ReadUInt16());
                return new ArchiveInfoBlock();
            default:
                // An ID such as 0x15 gives "The TZX block type 0x15 is not supported."
                throw new NotSupportedException($"The TZX block type 0x{(byte)type:X2} is not supported.");
        }
    }

    /// <summary>
    /// Low word, then high byte: the bytes 34h 12h 01h give 011234h, which is 70196. The largest
    /// value, 16,777,215, fits in an int.
    /// </summary>
    private static int ReadUInt24(BinaryReader reader) => reader.ReadUInt16() | (reader.ReadByte() << 16);

    private static byte[] ReadData(BinaryReader reader, int length) => reader.BaseStream.ReadExactly(length);
}
