using System.Collections;
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakAsm.IO;

/// <summary>
/// Bytes written from a start location on; writes go at Position, overwriting or extending.
/// </summary>
public sealed class MemoryRegion(Location location) : IMemoryRegion
{
    private readonly List<byte> bytes = [];

    public Location Location { get; } = location;

    public int Position { get; set; }

    public int Count => bytes.Count;

    public byte this[int index] => bytes[index];

    public void Write(byte value)
    {
        if (Position < bytes.Count)
        {
            bytes[Position] = value;
        }
        else
        {
            bytes.Add(value);
        }

        Position++;
    }

    public void Write(ushort value, Endian endian)
    {
        var low = (byte)value;
        var high = (byte)(value >> 8);
        Write(endian == Endian.Little ? low : high);
        Write(endian == Endian.Little ? high : low);
    }

    /// <summary>
    /// One byte per character.
    /// </summary>
    public void Write(string value)
    {
        foreach (var character in value)
        {
            Write((byte)character);
        }
    }

    /// <summary>
    /// Writes an opcode template; a null is a parameter's place and is written as zero.
    /// </summary>
    public void Write(IReadOnlyList<byte?> template)
    {
        foreach (var value in template)
        {
            Write(value ?? 0);
        }
    }

    /// <summary>
    /// Copies the bytes into a whole memory at the region's address, wrapping past 0xFFFF.
    /// </summary>
    public void CopyTo(IList<byte> target)
    {
        for (var index = 0; index < bytes.Count; index++)
        {
            target[(ushort)(Location.Address + index)] = bytes[index];
        }
    }

    public IEnumerator<byte> GetEnumerator() => bytes.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
