using System.Numerics;

namespace TordeBex.BinaryPrimitives;

/// <summary>
/// Single bits, nibbles and bytes of byte, word and int values; bit 0 is the rightmost bit.
/// </summary>
public static class BitExtensions
{
    public static bool GetBit(this byte value, int index) => (value & (1 << index)) != 0;

    public static bool GetBit(this ushort value, int index) => (value & (1 << index)) != 0;

    public static bool GetBit(this int value, int index) => (value & (1 << index)) != 0;

    public static byte SetBit(this byte value, int index) => (byte)(value | (1 << index));

    public static byte ResetBit(this byte value, int index) => (byte)(value & ~(1 << index));

    /// <summary>
    /// Keeps the bits outside <paramref name="mask"/> and takes the masked bits from <paramref name="from"/>.
    /// </summary>
    public static byte CopyBitsFrom(this byte value, byte from, byte mask) => (byte)((value & ~mask) | (from & mask));

    public static byte LowNibble(this byte value) => (byte)(value & 0x0F);

    public static byte HighNibble(this byte value) => (byte)(value >> 4);

    public static byte SetLowNibble(this byte value, byte nibble) => (byte)((value & 0xF0) | (nibble & 0x0F));

    public static byte SetHighNibble(this byte value, byte nibble) => (byte)((value & 0x0F) | (nibble << 4));

    /// <summary>
    /// True when the count of 1-bits is even, as the Z80's P/V flag shows parity.
    /// </summary>
    public static bool Parity(this byte value) => (BitOperations.PopCount(value) & 1) == 0;

    public static bool SignBit(this byte value) => value.GetBit(7);

    public static bool SignBit(this ushort value) => value.GetBit(15);

    public static bool LeftMostBit(this byte value) => value.GetBit(7);

    public static bool RightMostBit(this byte value) => value.GetBit(0);

    public static byte MostSignificantByte(this ushort value) => (byte)(value >> 8);

    public static byte LeastSignificantByte(this ushort value) => (byte)value;

    public static ushort ToUInt16(this (byte Low, byte High) bytes) => (ushort)(bytes.Low | (bytes.High << 8));

    /// <summary>
    /// The word made of two bytes in memory order, read with this byte order.
    /// </summary>
    public static ushort ToUInt16(this Endian endian, byte first, byte second) =>
        endian == Endian.Little ? (first, second).ToUInt16() : (second, first).ToUInt16();
}
