/*
 * Models 64 KiB of byte memory where every ushort address maps to one array slot; words are
 * little-endian and addresses wrap at 0xFFFF. SetByte, SetWord and the indexer always store, while
 * WriteByte and WriteWord drop writes inside the optional RomArea. State serializes to a fixed
 * 65541-byte layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Disassembly.OpcodeReader;
using TordeBex.OakAsm.IO;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu
{
    public sealed class Memory : IByteSpanConvertible, IEnumerable<byte>, IBinaryRestorable, IBinarySerializable, IBinaryDeserializable<Memory>
    {
        /// <summary>
        /// 65536 entries cover every ushort address, so a ushort offset can never run past the
        /// array.
        /// </summary>
        private const int Size = 65536;

        private readonly byte[] memory = new byte[Size];

        /// <summary>
        /// 65536 bytes plus a 1-byte flag and two 2-byte bounds: 65541.
        /// </summary>
        internal const int SerializedSize = Size + sizeof(bool) + sizeof(ushort) + sizeof(ushort);

        /// <summary>
        /// Inclusive bounds honored only by WriteByte and WriteWord; null means no address is
        /// read-only.
        /// </summary>
        public (ushort Start, ushort End)? RomArea { get; set; }

        public ArrayMemoryReader CreateMemoryReader(ushort address = 0) => new(memory, address);

        public void Load(Output output)
        {
            foreach (var region in output.Regions)
            {
                Load(region);
            }
        }

        public void Load(IMemoryRegion region) => region.CopyTo(memory);

        /// <summary>
        /// Goes byte by byte through SetByte, so RomArea is ignored, and in the default unchecked
        /// context the address wraps from 0xFFFF to 0 instead of throwing.
        /// </summary>
        public void Load(ushort address, IEnumerable<byte> bytes)
        {
            foreach (var b in bytes)
            {
                SetByte(address, b);
                ++address;
            }
        }

        /// <summary>
        /// Unlike the enumerable overload this does not wrap: a source longer than 65536 minus
        /// address makes CopyTo throw ArgumentException.
        /// </summary>
        public void Load(ushort address, byte[] bytes) => bytes.CopyTo(memory.AsSpan(address));

        public void Load(ushort address, ReadOnlySpan<byte> bytes) => bytes.CopyTo(memory.AsSpan(address));

        public void Load(ushort address, Stream bytes)
        {
            int b;
            while ((b = bytes.ReadByte()) != -1)
            {
                SetByte(address, (byte)b);
                ++address;
            }
        }

        public void Clear() => Array.Clear(memory);

        public void CopyTo(byte[] array, int arrayIndex) => memory.CopyTo(array, arrayIndex);

        /// <summary>
        /// Skips the bounds check: any ushort is below Size, so the offset stays inside the array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ReadByte(ushort address) => Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(memory), address);

        /// <summary>
        /// The cast keeps the low 16 bits, so 0x10005 reads address 0x0005 and -1 reads 0xFFFF.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ReadByte(int address) => ReadByte((ushort)address);

        /// <summary>
        /// Little-endian: low byte at address, high byte at address+1, e.g. 0x34 then 0x12 gives
        /// 0x1234; at 0xFFFF the high byte comes from 0x0000.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ReadWord(ushort address)
        {
            ushort word = memory[address];
            ++address;
            word += (ushort)(memory[address] << 8);

            return word;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ReadWord(int address) => ReadWord((ushort)address);

        /// <summary>
        /// Reads with ReadByte and writes with SetByte, so a write through the indexer ignores RomArea as SetWord does.
        /// </summary>
        public byte this[int address]
        {
            get => ReadByte(address);
            set => SetByte(address, value);
        }

        public ushort GetWord(int address) => ReadWord(address);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte SetByte(ushort address, byte value) => Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(memory), address) = value;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte SetByte(int address, byte value) => SetByte((ushort)address, value);

        /// <summary>
        /// Low byte first at address, high byte at address+1 with the same wrap; RomArea is not
        /// checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetWord(ushort address, ushort value)
        {
            SetByte(address, value.LeastSignificantByte());
            ++address;
            SetByte(address, value.MostSignificantByte());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetWord(int address, ushort value) => SetWord((ushort)address, value);

        /// <summary>
        /// Drops the write silently when address is inside RomArea, ends included; with RomArea
        /// (0x0000, 0x3FFF) a write to 0x3FFF is lost and one to 0x4000 is stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteByte(ushort address, byte value)
        {
            if (RomArea is { Start: var start, End: var end } && address >= start && address <= end)
            {
                return;
            }

            SetByte(address, value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteByte(int address, byte value) => WriteByte((ushort)address, value);

        /// <summary>
        /// Each half is checked on its own, so with RomArea ending at 0x3FFF a word written at
        /// 0x3FFF keeps only its high byte at 0x4000.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteWord(ushort address, ushort word)
        {
            WriteByte(address, word.LeastSignificantByte());
            ++address;
            WriteByte(address, word.MostSignificantByte());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteWord(int address, ushort value) => WriteWord((ushort)address, value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Span<byte> AsSpan() => memory;

        /// <summary>
        /// Runs from address to the end; an address outside 0..65536 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Span<byte> AsSpan(int address) => new(memory, address, Size - address);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Span<byte> AsSpan(int address, int length) => new(memory, address, length);

        public IEnumerator<byte> GetEnumerator() => ((IEnumerable<byte>)memory).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => memory.GetEnumerator();

        static Memory IBinaryDeserializable<Memory>.BinaryDeserialize<TReader>(ref TReader reader)
        {
            var value = new Memory();
            value.Restore(ref reader);

            return value;
        }

        bool IBinarySerializable.TryGetSerializedSize(out int size)
        {
            size = SerializedSize;
            return true;
        }

        void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

        /// <summary>
        /// Layout: 65536 memory bytes, the RomArea flag, then Start and End, or 4 skipped bytes
        /// when unset, keeping the size fixed at SerializedSize.
        /// </summary>
        internal void Serialize<TWriter>(ref TWriter writer)
            where TWriter : IBinaryWriter, allows ref struct
        {
            writer.Write(memory);

            if (RomArea.HasValue)
            {
                writer.Write(true);
                writer.Write(RomArea.Value.Start);
                writer.Write(RomArea.Value.End);
            }
            else
            {
                writer.Write(false);
                writer.Skip(sizeof(ushort) * 2);
            }
        }

        public void BinaryRestore<TReader>(ref TReader reader)
            where TReader : IBinaryReader, allows ref struct => Restore(ref reader);

        /// <summary>
        /// Must read fields in Serialize's order; skipping the unused bounds keeps the reader
        /// aligned with the fixed layout.
        /// </summary>
        internal void Restore<TReader>(ref TReader reader)
            where TReader : IBinaryReader, allows ref struct
        {
            reader.Read(memory);

            if (reader.ReadBool())
            {
                var start = reader.ReadUInt16();
                var end = reader.ReadUInt16();
                RomArea = (start, end);
            }
            else
            {
                RomArea = null;
                reader.Skip(sizeof(ushort) * 2);
            }
        }
    }
}
