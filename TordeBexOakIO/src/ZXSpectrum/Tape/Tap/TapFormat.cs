using static System.Buffers.Binary.BinaryPrimitives;

namespace TordeBex.OakIO.ZXSpectrum.Tape.Tap;

/// <summary>
/// A TAP file is a list of blocks, each a little-endian length and that many bytes: the flag
/// byte (0 for a header), the contents and a checksum. Each header block here is followed by its
/// data block.
/// </summary>
public sealed class TapFormat : FileFormat<TapFile>
{
    public static TapFormat Instance { get; } = new();

    private TapFormat() : base("tap")
    {
    }

    public override TapFile Read(Stream stream)
    {
        List<TapBlock> blocks = [];
        while (ReadBlock(stream) is { } header)
        {
            if (header.Length != TapHeader.Length || header[0] != 0)
            {
                throw new InvalidDataException("A TAP data block has no header block before it.");
            }

            byte[] data = ReadBlock(stream) ?? throw new EndOfStreamException("The TAP file ends after a header block.");
            blocks.Add(new TapBlock(new TapHeader(header), data));
        }

        return new TapFile(blocks);
    }

    public override void Write(TapFile file, Stream stream)
    {
        foreach (TapBlock block in file.Blocks)
        {
            WriteBlock(stream, block.Header.Data);
            WriteBlock(stream, block.Data);
        }
    }

    private static byte[]? ReadBlock(Stream stream)
    {
        int low = stream.ReadByte();
        if (low < 0)
        {
            return null;
        }

        int length = low | (stream.ReadExactly(1)[0] << 8);
        return stream.ReadExactly(length);
    }

    private static void WriteBlock(Stream stream, byte[] data)
    {
        Span<byte> length = stackalloc byte[2];
        WriteUInt16LittleEndian(length, (ushort)data.Length);
        stream.Write(length);
        stream.Write(data);
    }
}
