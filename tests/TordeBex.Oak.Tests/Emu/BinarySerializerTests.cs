/*
 * Tests the binary serializers with a sample type whose fields cover each value kind the reader
 * and writer interfaces handle. It checks that span and stream writers produce the same
 * little-endian layout and that it reads back. It also checks that input or output one byte short
 * throws EndOfStreamException, and that StateSerializer round-trips a BinaryWriter-based state
 * through a byte array and a list.
 */
using TordeBex.OakEmu;
using TordeBex.OakEmu.Serialization;
using Xunit;

namespace TordeBex.Oak.Tests.Emu;

public class BinarySerializerTests
{
    private enum Kind : byte { First, Second }

    /// <summary>Every kind of value the readers and writers handle, in a fixed layout of 26 bytes.</summary>
    private sealed class Sample : IBinaryDeserializable<Sample>
    {
        public bool Flag; public Kind Kind; public byte Byte; public ushort Word; public uint Long; public ulong Quad;
        public byte[] Bytes = new byte[3];
        public byte[] Prefixed = new byte[2];

        public bool TryGetSerializedSize(out int size)
        {
            // 1 bool, 1 enum and 1 byte, then 2, 4 and 8 for the numbers, 3 raw bytes, 2 skipped,
            // a 2-byte length and 2 prefixed bytes: 26 in all.
            size = 26;
            return true;
        }

        public void BinarySerialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
        {
            writer.Write(Flag); writer.Write(Kind); writer.Write(Byte); writer.Write(Word); writer.Write(Long); writer.Write(Quad);
            // In the expected layout, Skip leaves two zero bytes here, and WriteWithLengthPrefix
            // puts a 16-bit count before the data.
            writer.Write(Bytes); writer.Skip(2); writer.WriteWithLengthPrefix(Prefixed);
        }

        /// <summary>
        /// Reads must follow BinarySerialize in the same order, since the layout carries no field
        /// names; Read and ReadWithLengthPrefix fill the arrays the initializer already allocated.
        /// </summary>
        public static Sample BinaryDeserialize<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
        {
            var value = new Sample { Flag = reader.ReadBool(), Kind = reader.ReadEnum<Kind>(), Byte = reader.ReadByte(),
                Word = reader.ReadUInt16(), Long = reader.ReadUInt32(), Quad = reader.ReadUInt64() };
            reader.Read(value.Bytes);
            reader.Skip(2);
            reader.ReadWithLengthPrefix(value.Prefixed);
            return value;
        }
    }

    private static Sample Filled() => new()
    {
        Flag = true, Kind = Kind.Second, Byte = 0x12, Word = 0x3456, Long = 0x789ABCDE, Quad = 0x0102030405060708,
        Bytes = [1, 2, 3], Prefixed = [0xAA, 0xBB],
    };

    [Fact]
    public void SpanAndStreamWritersGiveTheSameLittleEndianBytesAndReadBack()
    {
        var fromSpan = BinarySerializer.Serialize(Filled());
        using var stream = new MemoryStream();
        BinarySerializer.Serialize(Filled(), stream);

        Assert.Equal(fromSpan, stream.ToArray());
        // Each multi-byte number is stored low byte first, so Word 0x3456 appears as 56 34, and
        // Prefixed's length 2 appears as 2, 0.
        Assert.Equal(new byte[] { 1, 1, 0x12, 0x56, 0x34, 0xDE, 0xBC, 0x9A, 0x78, 8, 7, 6, 5, 4, 3, 2, 1, 1, 2, 3, 0, 0, 2, 0, 0xAA, 0xBB }, fromSpan);

        var copy = BinarySerializer.Copy(Filled());
        Assert.Equal((true, Kind.Second, (byte)0x12, (ushort)0x3456, 0x789ABCDEu, 0x0102030405060708ul), (copy.Flag, copy.Kind, copy.Byte, copy.Word, copy.Long, copy.Quad));
        Assert.Equal(new byte[] { 1, 2, 3 }, copy.Bytes);
        Assert.Equal(new byte[] { 0xAA, 0xBB }, copy.Prefixed);
    }

    [Fact]
    public void ReadingPastTheEndThrowsEndOfStream()
    {
        // Dropping the last byte leaves the prefixed array one byte short of its stated length.
        var bytes = BinarySerializer.Serialize(Filled())[..25];

        Assert.Throws<EndOfStreamException>(() => BinarySerializer.Deserialize<Sample>(bytes));
        // The destination span is one byte smaller than the 26 the sample writes.
        Assert.Throws<EndOfStreamException>(() => BinarySerializer.Serialize(Filled(), new byte[25].AsSpan()));
        // Memory's saved state needs more than a bare 0x10000 bytes, so this stream runs out while
        // restoring.
        Assert.Throws<EndOfStreamException>(() => BinarySerializer.Restore(new Memory(), new MemoryStream(new byte[0x10000])));
    }

    private sealed class Counter : IHasSerializableState
    {
        public string Name = "";
        public ulong Count;
        public void SaveState(BinaryWriter writer) { writer.Write(Name); writer.Write(Count); }
        public void LoadState(BinaryReader reader) { Name = reader.ReadString(); Count = reader.ReadUInt64(); }
    }

    [Fact]
    public void StateSerializerReadsBackFromBytesAndFromAList()
    {
        // BinaryWriter stores the string as length-prefixed UTF-8, so the non-ASCII name checks
        // that a multi-byte character survives.
        var bytes = StateSerializer.Save(new Counter { Name = "Ä", Count = 42 });

        var fromList = StateSerializer.Load<Counter>(new List<byte>(bytes));
        var copy = StateSerializer.Copy(fromList);

        Assert.Equal(("Ä", 42ul), (copy.Name, copy.Count));
        // Cutting the last byte leaves Count incomplete, and the list source must report that as
        // EndOfStreamException too.
        Assert.Throws<EndOfStreamException>(() => StateSerializer.Load<Counter>(new List<byte>(bytes[..^1])));
    }
}
