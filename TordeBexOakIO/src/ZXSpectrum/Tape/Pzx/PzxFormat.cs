using System.Text;

namespace TordeBex.OakIO.ZXSpectrum.Tape.Pzx;

/// <summary>
/// Reads PZX files: blocks, each a four-letter tag, a little-endian 32-bit size and that many
/// bytes; the first block is PZXT. Other tags than the six read here are refused.
/// </summary>
public sealed class PzxFormat : FileFormat<PzxFile>
{
    private const uint LevelBit = 0x8000_0000;

    public static PzxFormat Instance { get; } = new();

    private PzxFormat() : base("pzx")
    {
    }

    public override PzxFile Read(Stream stream)
    {
        List<PzxBlock> blocks = [];
        while (stream.ReadByte() is var first and >= 0)
        {
            byte[] tagAndSize = stream.ReadExactly(7);
            string tag = (char)first + Encoding.ASCII.GetString(tagAndSize, 0, 3);
            byte[] body = stream.ReadExactly((int)BitConverter.ToUInt32(tagAndSize, 3));
            if (blocks.Count == 0 && tag != "PZXT")
            {
                throw new InvalidDataException("The file is not a PZX file.");
            }

            using BinaryReader reader = new(new MemoryStream(body), Encoding.ASCII);
            blocks.Add(tag switch
                       {
                           "PZXT" => new PzxHeaderBlock(),
                           "PULS" => new PulseSequenceBlock(ReadPulses(reader)),
                           "DATA" => ReadData(reader),
                           "PAUS" => ReadPause(reader),
                           "BRWS" => new BrowsePointBlock(),
                           "STOP" => new StopBlock(),
                           _ => throw new NotSupportedException($"The PZX block type {tag} is not supported.")
                       });
        }

        return new PzxFile(blocks);
    }

    public override void Write(PzxFile file, Stream stream) => throw new NotSupportedException("Writing PZX files is not supported.");

    /// <summary>
    /// A pulse is one word of duration; a first word above 0x8000 is a repeat count (low 15 bits)
    /// before it, and a duration word with bit 15 set is the high half of a 31-bit duration.
    /// </summary>
    private static List<Pulse> ReadPulses(BinaryReader reader)
    {
        List<Pulse> pulses = [];
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
            ushort count = 1;
            uint duration = reader.ReadUInt16();
            if (duration > 0x8000)
            {
                count = (ushort)(duration & 0x7FFF);
                duration = reader.ReadUInt16();
            }

            if (duration >= 0x8000)
            {
                duration = ((duration & 0x7FFF) << 16) | reader.ReadUInt16();
            }

            pulses.Add(new Pulse(count, duration));
        }

        return pulses;
    }

    private static DataBlock ReadData(BinaryReader reader)
    {
        uint bits = reader.ReadUInt32();
        DataHeader header = new(bits & ~LevelBit, (bits & LevelBit) != 0, reader.ReadUInt16());
        byte zeroPulses = reader.ReadByte();
        byte onePulses = reader.ReadByte();
        ushort[] zeroBit = ReadWords(reader, zeroPulses);
        ushort[] oneBit = ReadWords(reader, onePulses);

        return new DataBlock(header, zeroBit, oneBit, reader.BaseStream.ReadExactly((int)((header.BitCount + 7) / 8)));
    }

    private static PauseBlock ReadPause(BinaryReader reader)
    {
        uint duration = reader.ReadUInt32();
        return new PauseBlock(new PauseHeader(duration & ~LevelBit, (duration & LevelBit) != 0));
    }

    private static ushort[] ReadWords(BinaryReader reader, int count) => Enumerable.Range(0, count).Select(_ => reader.ReadUInt16()).ToArray();
}
