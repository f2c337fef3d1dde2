/*
 * Writes serialized data into a fixed span or raw memory through a ref to the next byte and a
 * remaining count; big-endian platforms are rejected when the type is first used.
 */
using System;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Serialization
{
    internal ref partial struct SpanBinaryWriter : IBinaryWriter
    {
        private ref byte target;
        private int remaining;

        static SpanBinaryWriter()
        {
            if (!BitConverter.IsLittleEndian)
            {
                throw new PlatformNotSupportedException("SpanSerializationWriter only supports little-endian platforms.");
            }
        }

        public unsafe SpanBinaryWriter(nint pointer, int length)
            : this(new Span<byte>((void*)pointer, length))
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteWithLengthPrefix(ReadOnlySpan<byte> value)
        {
            // A 3-byte span is stored as length 3, then the bytes.
            Write((ushort)value.Length);
            Write(value);
        }
    }
}
