/*
 * Reads serialized values straight from a Stream in little-endian order, turning an early end of
 * stream into EndOfStreamException rather than partial data.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Serialization
{
    internal readonly ref partial struct StreamBinaryReader(Stream stream) : IBinaryReader
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ReadBool() => ReadByte() != 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TEnum ReadEnum<TEnum>()
            where TEnum : struct, Enum
        {
            // Checked first so an enum wider than one byte is never filled from a single byte.
            EnumSerialization.EnsureByteSized<TEnum>();

            var value = ReadByte();
            return Unsafe.As<byte, TEnum>(ref value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ReadByte()
        {
            // Stream.ReadByte signals the end with -1, which no byte value can equal.
            var b = stream.ReadByte();
            if (b == -1)
            {
                throw new EndOfStreamException("Attempted to read past the end of the stream.");
            }

            return (byte)b;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ReadUInt16() => stream.ReadUInt16OrThrow(Endian.Little);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint ReadUInt32() => stream.ReadUInt32OrThrow(Endian.Little);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ulong ReadUInt64() => stream.ReadUInt64OrThrow(Endian.Little);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Read(Span<byte> value) => stream.ReadExactly(value);

        /// <summary>
        /// Reads the ushort length, then fills only that many leading bytes of value; a length
        /// above value.Length throws ArgumentOutOfRangeException before any data is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ReadWithLengthPrefix(Span<byte> value) => Read(value[..ReadUInt16()]);
    }
}
