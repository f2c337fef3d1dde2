/*
 * Writes fixed-size little-endian values, enums, byte runs and zero padding into a span, the
 * mirror of SpanBinaryReader. A reference to the next free byte and a count of the bytes left move
 * together in Advance. Ensure checks the count first, so a write that would not fit throws
 * EndOfStreamException and leaves both the span and the position unchanged.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakEmu.Serialization
{
    internal ref partial struct SpanBinaryWriter
    {
        /// <summary>
        /// An empty target gives remaining 0, so any write of one or more bytes throws.
        /// </summary>
        public SpanBinaryWriter(Span<byte> target)
        {
            this.target = ref MemoryMarshal.GetReference(target);
            remaining = target.Length;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(bool value) => Put(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write<TEnum>(TEnum value)
            where TEnum : struct, Enum
        {
            EnumSerialization.EnsureByteSized<TEnum>();
            // Only the enum's single byte is written, matching ReadEnum, which reads one byte
            // back.
            Put(Unsafe.As<TEnum, byte>(ref value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(byte value) => Put(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ushort value) => Put(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(uint value) => Put(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ulong value) => Put(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ReadOnlySpan<byte> value)
        {
            Ensure(value.Length);
            // CreateSpan over exactly value.Length bytes limits the copy to the room Ensure has
            // already checked.
            value.CopyTo(MemoryMarshal.CreateSpan(ref target, value.Length));
            Advance(value.Length);
        }

        /// <summary>
        /// Writes length zero bytes, so the padding reads back the same whatever the buffer held.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Skip(int length)
        {
            Ensure(length);
            MemoryMarshal.CreateSpan(ref target, length).Clear();
            Advance(length);
        }

        /// <summary>
        /// Writes a value in native byte order, which the static constructor ensures is little-endian.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Put<T>(T value)
            where T : unmanaged
        {
            Ensure(Unsafe.SizeOf<T>());
            Unsafe.WriteUnaligned(ref target, value);
            Advance(Unsafe.SizeOf<T>());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Advance(int length)
        {
            target = ref Unsafe.Add(ref target, length);
            remaining -= length;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private readonly void Ensure(int length)
        {
            if (length > remaining)
            {
                throw new EndOfStreamException("Attempted to write past the end of the span.");
            }
        }
    }
}
