/*
 * Reads fixed-size little-endian values, enums and raw byte runs from a span. It keeps a reference
 * to the next unread byte and a count of the bytes left. Each read checks the count with Ensure
 * before it touches memory, then Advance moves the reference and lowers the count together, so the
 * two stay in step. A read that would run past the end throws EndOfStreamException without moving
 * the position.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakEmu.Serialization
{
    internal ref partial struct SpanBinaryReader
    {
        /// <summary>
        /// Keeps a reference to the first byte instead of the span itself; an empty span gives
        /// remaining 0, so any read of one or more bytes throws.
        /// </summary>
        public SpanBinaryReader(ReadOnlySpan<byte> source)
        {
            this.source = ref MemoryMarshal.GetReference(source);
            remaining = source.Length;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ReadBool() => ReadByte() != 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TEnum ReadEnum<TEnum>()
            where TEnum : struct, Enum
        {
            // One byte is read and reinterpreted as the enum, which relies on the enum being
            // byte-sized.
            EnumSerialization.EnsureByteSized<TEnum>();
            var value = ReadByte();
            return Unsafe.As<byte, TEnum>(ref value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ReadByte() => Take<byte>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ReadUInt16() => Take<ushort>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint ReadUInt32() => Take<uint>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ulong ReadUInt64() => Take<ulong>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Read(Span<byte> value)
        {
            Ensure(value.Length);
            MemoryMarshal.CreateReadOnlySpan(ref source, value.Length).CopyTo(value);
            Advance(value.Length);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ReadWithLengthPrefix(Span<byte> value) => Read(value[..ReadUInt16()]);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Skip(int length)
        {
            Ensure(length);
            Advance(length);
        }

        /// <summary>
        /// Reads a value in native byte order, which the static constructor ensures is little-endian.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private T Take<T>()
            where T : unmanaged
        {
            Ensure(Unsafe.SizeOf<T>());
            var value = Unsafe.ReadUnaligned<T>(ref source);
            Advance(Unsafe.SizeOf<T>());
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Advance(int length)
        {
            source = ref Unsafe.Add(ref source, length);
            remaining -= length;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private readonly void Ensure(int length)
        {
            if (length > remaining)
            {
                throw new EndOfStreamException("Attempted to read past the end of the span.");
            }
        }
    }
}
