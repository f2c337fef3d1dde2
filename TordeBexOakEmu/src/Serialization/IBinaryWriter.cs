/*
 * Sink for serialized primitives, written in call order; the stream and span writers prefix
 * WriteWithLengthPrefix data with a ushort length.
 */
using System;

namespace TordeBex.OakEmu.Serialization
{
    public interface IBinaryWriter
    {
        void Write(bool value);

        void Write<TEnum>(TEnum value)
            where TEnum : struct, Enum;

        void Write(byte value);

        void Write(ushort value);

        void Write(uint value);

        void Write(ulong value);

        void Write(ReadOnlySpan<byte> value);

        void WriteWithLengthPrefix(ReadOnlySpan<byte> value);

        void Skip(int length);
    }
}
