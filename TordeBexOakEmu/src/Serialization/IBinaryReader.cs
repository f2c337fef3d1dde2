/*
 * Counterpart to IBinaryWriter: each method consumes what the matching write produced, so restores
 * must read in the order serialization wrote.
 */
using System;
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Serialization
{
    public interface IBinaryReader
    {
        bool ReadBool();

        TEnum ReadEnum<TEnum>()
            where TEnum : struct, Enum;

        byte ReadByte();

        ushort ReadUInt16();

        uint ReadUInt32();

        ulong ReadUInt64();

        void Read(Span<byte> value);

        void ReadWithLengthPrefix(Span<byte> value);

        void Skip(int length);
    }
}
