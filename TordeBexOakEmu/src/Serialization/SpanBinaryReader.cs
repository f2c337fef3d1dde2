/*
 * Reads serialized data from a span or raw memory, tracking a ref to the next byte and the count
 * left; the static constructor rejects big-endian platforms on first use.
 */
using System;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Serialization
{
    internal ref partial struct SpanBinaryReader : IBinaryReader
    {
        private ref byte source;
        private int remaining;

        static SpanBinaryReader()
        {
            if (!BitConverter.IsLittleEndian)
            {
                throw new PlatformNotSupportedException("SpanSerializationReader only supports little-endian platforms.");
            }
        }

        public unsafe SpanBinaryReader(nint pointer, int length)
            : this(new ReadOnlySpan<byte>((void*)pointer, length))
        {
        }
    }
}
