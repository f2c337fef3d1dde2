/*
 * Writes serialized values straight to a Stream: one byte for bool and enums, little-endian
 * integers and raw spans, in the order StreamBinaryReader reads them back.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Serialization
{
    internal readonly ref partial struct StreamBinaryWriter(Stream stream) : IBinaryWriter
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(bool value) => stream.WriteByte(Unsafe.As<bool, byte>(ref value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write<TEnum>(TEnum value)
            where TEnum : struct, Enum
        {
            // Throws before any byte is written when the enum is not one byte wide.
            EnumSerialization.EnsureByteSized<TEnum>();
            stream.WriteByte(Unsafe.As<TEnum, byte>(ref value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(byte value) => stream.WriteByte(value);

        /// <summary>
        /// Low byte first: 0x1234 goes out as 0x34 then 0x12.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ushort value) => stream.WriteUInt16(value, Endian.Little);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(uint value) => stream.WriteUInt32(value, Endian.Little);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ulong value) => stream.WriteUInt64(value, Endian.Little);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ReadOnlySpan<byte> value) => stream.Write(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteWithLengthPrefix(ReadOnlySpan<byte> value)
        {
            // Length first, e.g. a 5-byte span gives 05 00, then the five bytes.
            Write((ushort)value.Length);
            Write(value);
        }
    }
}
