/*
 * Reads and writes RZX input recordings as a list of blocks. Read checks the signature, then reads
 * blocks until the stream ends, turning creator, snapshot and input-recording bodies into block
 * objects; bodies with other IDs are read and dropped. Write emits the header, then builds each
 * block body in a memory stream so that its length is known before the ID and length go out.
 * Snapshot and frame data pass through zlib in both directions.
 */
using static System.Buffers.Binary.BinaryPrimitives;
using System.IO.Compression;
using System.Text;

namespace TordeBex.OakIO.ZXSpectrum.Recording.Rzx;

/// <summary>
/// RZX: "RZX!", version 0.13 and 32-bit flags, then blocks, each an ID byte, a 32-bit length that
/// counts those five bytes, and the body (little-endian). Snapshots and input recordings are
/// written zlib-compressed. Blocks of other IDs (security, signatures) are skipped.
/// </summary>
public sealed class RzxFormat : FileFormat<RzxFile>
{
    private const byte CreatorId = 0x10;
    private const byte SnapshotId = 0x30;
    private const byte InputRecordingId = 0x80;
    private const int CreatorLength = 20;
    private const uint CompressedFlag = 2;
    /// <summary>
    /// An input count that means the frame repeats the previous frame's reads.
    /// </summary>
    private const ushort RepeatedInputCount = 0xFFFF;
    private static readonly byte[] Signature = "RZX!"u8.ToArray();

    public static RzxFormat Instance { get; } = new();

    private RzxFormat() : base("rzx")
    {
    }

    public override RzxFile Read(Stream stream)
    {
        // The ten header bytes are the signature, two version bytes and the 32-bit flags; only the
        // signature is compared.
        if (!stream.ReadExactly(10).AsSpan(0, Signature.Length).SequenceEqual(Signature))
        {
            throw new InvalidDataException("The file is not an RZX file.");
        }

        List<RzxBlock> blocks = [];
        // ReadByte returns -1 at the end of the stream, which ends the loop, so a header with no
        // blocks reads as an empty list.
        while (stream.ReadByte() is var id and >= 0)
        {
            int length = ReadInt32LittleEndian(stream.ReadExactly(4));
            // The length field includes the ID byte and itself, so a block of length 25 has a
            // 20-byte body. Bodies of unknown IDs are read too, which moves the stream past them
            // before the switch ignores them.
            byte[] body = stream.ReadExactly(length - 5);
            switch (id)
            {
                case CreatorId:
                    blocks.Add(new RzxCreatorBlock(ReadString(body.AsSpan(0, CreatorLength)), Word(body, 20), Word(body, 22)));
                    break;
                case SnapshotId:
                    blocks.Add(ReadSnapshot(body));
                    break;
                case InputRecordingId:
                    blocks.Add(ReadInputRecording(body));
                    break;
            }
        }

        return new RzxFile(blocks);
    }

    public override void Write(RzxFile file, Stream stream)
    {
        stream.Write(Signature);
        stream.Write([0, 13, 0, 0, 0, 0]);
        foreach (RzxBlock block in file.Blocks)
        {
            using MemoryStream body = new();
            byte id;
            switch (block)
            {
                case RzxCreatorBlock creator:
                    id = CreatorId;
                    byte[] name = new byte[CreatorLength];
                    // At most 19 characters are copied, so the last of the 20 name bytes stays
                    // zero.
                    Encoding.ASCII.GetBytes(creator.Creator, 0, Math.Min(creator.Creator.Length, CreatorLength - 1), name, 0);
                    body.Write(name);
                    WriteUInt16(body, creator.MajorVersion);
                    WriteUInt16(body, creator.MinorVersion);
                    break;
                case RzxSnapshotBlock snapshot:
                    id = SnapshotId;
                    WriteUInt32(body, CompressedFlag);
                    byte[] extension = new byte[4];
                    // Shorter extensions are zero-padded, and ReadString trims the padding again.
                    Encoding.ASCII.GetBytes(snapshot.Extension, 0, Math.Min(snapshot.Extension.Length, 4), extension, 0);
                    body.Write(extension);
                    // This is the uncompressed size, which ReadSnapshot hands to Decompress.
                    WriteUInt32(body, (uint)snapshot.SnapshotData.Count);
                    body.Write(Compress(snapshot.SnapshotData.ToArray()));
                    break;
                case RzxInputRecordingBlock recording:
                    id = InputRecordingId;
                    WriteUInt32(body, (uint)recording.Frames.Count);
                    // This is the reserved byte. After it and the next two fields, the frames
                    // start at offset 13, where ReadInputRecording expects them.
                    body.WriteByte(0);
                    // The T-state counter at the start.
                    WriteUInt32(body, 0);
                    WriteUInt32(body, CompressedFlag);
                    body.Write(Compress(WriteFrames(recording.Frames)));
                    break;
                default:
                    throw new NotSupportedException($"RZX block {block.GetType().Name} cannot be written.");
            }

            stream.WriteByte(id);
            // The body length plus the five bytes of ID and length, matching the length - 5 in
            // Read.
            WriteUInt32(stream, (uint)body.Length + 5);
            // Writing leaves the position at the end; without the rewind, CopyTo would copy
            // nothing.
            body.Position = 0;
            body.CopyTo(stream);
        }
    }

    /// <summary>
    /// Flags (bit 0: the snapshot is in another file, bit 1: compressed), a four-character
    /// extension, the uncompressed length and the snapshot.
    /// </summary>
    private static RzxSnapshotBlock ReadSnapshot(byte[] body)
    {
        uint flags = ReadUInt32LittleEndian(body);
        if ((flags & 1) != 0)
        {
            throw new NotSupportedException("RZX snapshots in another file are not supported.");
        }

        string extension = ReadString(body.AsSpan(4, 4));
        int length = ReadInt32LittleEndian(body.AsSpan(8));
        // Offset 12 is past the flags, extension and length. Compressed data is inflated to
        // exactly the stored length; otherwise those bytes are sliced out directly.
        byte[] data = (flags & CompressedFlag) != 0 ? Decompress(body.AsSpan(12).ToArray(), length) : body[12..(12 + length)];

        return new RzxSnapshotBlock(extension, data);
    }

    /// <summary>
    /// The frame count, a reserved byte, the T-state counter, flags (bit 0: encrypted, bit 1:
    /// compressed) and the frames: fetch count, input count and the input bytes.
    /// </summary>
    private static RzxInputRecordingBlock ReadInputRecording(byte[] body)
    {
        int frameCount = ReadInt32LittleEndian(body);
        // Offset 9 skips the frame count (4 bytes), the reserved byte and the T-state counter (4
        // bytes).
        uint flags = ReadUInt32LittleEndian(body.AsSpan(9));
        if ((flags & 1) != 0)
        {
            throw new NotSupportedException("Encrypted RZX input recordings are not supported.");
        }

        using Stream frames = (flags & CompressedFlag) != 0
                                  ? new ZLibStream(new MemoryStream(body, 13, body.Length - 13), CompressionMode.Decompress)
                                  : new MemoryStream(body, 13, body.Length - 13);
        List<RzxInputFrame> result = [];
        for (int frame = 0; frame < frameCount; frame++)
        {
            byte[] counts = frames.ReadExactly(4);
            ushort fetchCount = Word(counts, 0);
            ushort inputCount = Word(counts, 2);
            // An input count of 0xFFFF has no input bytes after it, so nothing more is read.
            // Otherwise the next inputCount bytes are the frame's reads; for example, counts 00 01
            // 02 00 give 256 fetches and two input bytes.
            result.Add(inputCount == RepeatedInputCount
                           ? new RzxInputFrame(fetchCount, [], true)
                           : new RzxInputFrame(fetchCount, frames.ReadExactly(inputCount)));
        }

        return new RzxInputRecordingBlock(result);
    }

    private static byte[] WriteFrames(IReadOnlyList<RzxInputFrame> frames)
    {
        using MemoryStream stream = new();
        foreach (RzxInputFrame frame in frames)
        {
            WriteUInt16(stream, frame.FetchCount);
            // Mirrors the reader: a repeated frame stores 0xFFFF and none of its InputReads.
            WriteUInt16(stream, frame.RepeatsPreviousInputReads ? RepeatedInputCount : (ushort)frame.InputReads.Count);
            if (!frame.RepeatsPreviousInputReads)
            {
                stream.Write(frame.InputReads.ToArray());
            }
        }

        return stream.ToArray();
    }

    private static byte[] Compress(byte[] data)
    {
        using MemoryStream result = new();
        // leaveOpen keeps result usable after the zlib stream is disposed. Disposing writes out
        // the final compressed data, so ToArray must come after this block.
        using (ZLibStream zlib = new(result, CompressionLevel.Optimal, true))
        {
            zlib.Write(data);
        }

        return result.ToArray();
    }

    private static byte[] Decompress(byte[] data, int length)
    {
        using ZLibStream zlib = new(new MemoryStream(data), CompressionMode.Decompress);
        return zlib.ReadExactly(length);
    }

    private static string ReadString(ReadOnlySpan<byte> data) => Encoding.ASCII.GetString(data).TrimEnd('\0');

    private static ushort Word(byte[] data, int offset) => ReadUInt16LittleEndian(data.AsSpan(offset));

    private static void WriteUInt16(Stream stream, ushort value)
    {
        Span<byte> bytes = stackalloc byte[2];
        WriteUInt16LittleEndian(bytes, value);
        stream.Write(bytes);
    }

    private static void WriteUInt32(Stream stream, uint value)
    {
        Span<byte> bytes = stackalloc byte[4];
        WriteUInt32LittleEndian(bytes, value);
        stream.Write(bytes);
    }
}
