namespace TordeBex.BinaryPrimitives;

/// <summary>
/// Words of 2, 4 and 8 bytes read from and written to a stream in a given byte order.
/// </summary>
public static class StreamExtensions
{
    public static ushort ReadUInt16OrThrow(this Stream stream, Endian endian)
    {
        // stackalloc keeps the buffer off the heap.
        Span<byte> bytes = stackalloc byte[2];
        // ReadExactly throws EndOfStreamException when the stream ends first.
        stream.ReadExactly(bytes);
        // Any value but Little reads big-endian. Example: bytes 34 12 give 0x1234 little-endian
        // and 0x3412 big-endian.
        return endian == Endian.Little
            ? System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(bytes)
            : System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(bytes);
    }

    public static uint ReadUInt32OrThrow(this Stream stream, Endian endian)
    {
        Span<byte> bytes = stackalloc byte[4];
        stream.ReadExactly(bytes);
        return endian == Endian.Little
            ? System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(bytes)
            : System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(bytes);
    }

    public static ulong ReadUInt64OrThrow(this Stream stream, Endian endian)
    {
        Span<byte> bytes = stackalloc byte[8];
        stream.ReadExactly(bytes);
        return endian == Endian.Little
            ? System.Buffers.Binary.BinaryPrimitives.ReadUInt64LittleEndian(bytes)
            : System.Buffers.Binary.BinaryPrimitives.ReadUInt64BigEndian(bytes);
    }

    public static void WriteUInt16(this Stream stream, ushort value, Endian endian)
    {
        Span<byte> bytes = stackalloc byte[2];
        // Example: 0x1234 is written 34 12 little-endian and 12 34 big-endian.
        if (endian == Endian.Little)
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
        else
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
        stream.Write(bytes);
    }

    public static void WriteUInt32(this Stream stream, uint value, Endian endian)
    {
        Span<byte> bytes = stackalloc byte[4];
        if (endian == Endian.Little)
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
        else
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
        stream.Write(bytes);
    }

    public static void WriteUInt64(this Stream stream, ulong value, Endian endian)
    {
        Span<byte> bytes = stackalloc byte[8];
        if (endian == Endian.Little)
            System.Buffers.Binary.BinaryPrimitives.WriteUInt64LittleEndian(bytes, value);
        else
            System.Buffers.Binary.BinaryPrimitives.WriteUInt64BigEndian(bytes, value);
        stream.Write(bytes);
    }
}
