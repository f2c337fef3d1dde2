/*
 * Drives IBinarySerializable and IBinaryRestorable implementations through span, pointer or stream
 * writers and readers. Objects that report a serialized size get an exact buffer; others go
 * through a growable MemoryStream. Copy makes deep copies by serializing an object and reading the
 * bytes back, either into a new instance or into an existing target.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Serialization
{
    public static partial class BinarySerializer
    {
        /// <summary>
        /// A known size allocates exactly that many bytes; otherwise the data goes to a
        /// MemoryStream and ToArray copies it out.
        /// </summary>
        public static byte[] Serialize(IBinarySerializable serializable)
        {
            if (serializable.TryGetSerializedSize(out var serializedSize))
            {
                var arr = new byte[serializedSize];
                Serialize(serializable, arr);
                return arr;
            }

            using var stream = new MemoryStream();
            Serialize(serializable, stream);
            return stream.ToArray();
        }

        /// <summary>
        /// pointer must address at least length writable bytes that stay valid for the call.
        /// </summary>
        public static unsafe void Serialize(IBinarySerializable serializable, nint pointer, int length)
        {
            var writer = new SpanBinaryWriter(pointer, length);
            serializable.BinarySerialize(ref writer);
        }

        public static void Serialize(IBinarySerializable serializable, Span<byte> buffer)
        {
            var writer = new SpanBinaryWriter(buffer);
            serializable.BinarySerialize(ref writer);
        }

        public static void Serialize(IBinarySerializable serializable, Stream stream)
        {
            var writer = new StreamBinaryWriter(stream);
            serializable.BinarySerialize(ref writer);
        }

        internal static void Serialize<TWriter>(IBinarySerializable serializable, ref TWriter writer)
            where TWriter : IBinaryWriter, allows ref struct =>
            serializable.BinarySerialize(ref writer);

        public static T Deserialize<T>(byte[] bytes)
            where T : IBinaryDeserializable<T> => Deserialize<T>(bytes.AsSpan());

        /// <summary>
        /// Same contract as the pointer Serialize: length readable bytes at pointer.
        /// </summary>
        public static unsafe void Restore<T>(T value, nint pointer, int length)
            where T : IBinaryRestorable
        {
            var reader = new SpanBinaryReader(pointer, length);
            value.BinaryRestore(ref reader);
        }

        public static void Restore<T>(T value, ReadOnlySpan<byte> bytes)
            where T : IBinaryRestorable
        {
            var reader = new SpanBinaryReader(bytes);
            value.BinaryRestore(ref reader);
        }

        public static void Restore<T>(T value, byte[] bytes)
            where T : IBinaryRestorable =>
            Restore(value, bytes.AsSpan());

        /// <summary>
        /// Reads from the stream's current position; the object's BinaryRestore decides how many
        /// bytes are consumed.
        /// </summary>
        public static void Restore(IBinaryRestorable value, Stream stream)
        {
            var reader = new StreamBinaryReader(stream);
            value.BinaryRestore(ref reader);
        }

        internal static void Restore<TReader>(IBinaryRestorable value, ref TReader reader)
            where TReader : IBinaryReader, allows ref struct =>
            value.BinaryRestore(ref reader);

        /// <summary>
        /// Returns a new T rebuilt from original's serialized bytes.
        /// </summary>
        public static T Copy<T>(T original)
            where T : IBinaryDeserializable<T>
        {
            if (original.TryGetSerializedSize(out var serializedSize))
            {
                // Rent can return a larger array, so the span is cut to the exact size the writer
                // and reader will see.
                var bytes = System.Buffers.ArrayPool<byte>.Shared.Rent(serializedSize);
                try
                {
                    var span = bytes.AsSpan(0, serializedSize);
                    Serialize(original, span);

                    return Deserialize<T>(span);
                }
                finally
                {
                    // Returned in finally so a throwing Serialize or Deserialize does not leak the
                    // rented array.
                    System.Buffers.ArrayPool<byte>.Shared.Return(bytes);
                }
            }

            // Without a known size, falls back to a freshly allocated array from Serialize.
            return Deserialize<T>(Serialize(original));
        }

        /// <summary>
        /// Overwrites target in place through BinaryRestore, keeping target's identity, e.g.
        /// copying one Memory's 65536 bytes and RomArea into another.
        /// </summary>
        public static void Copy<T>(T original, T target)
            where T : IBinaryRestorable
        {
            if (original.TryGetSerializedSize(out var serializedSize))
            {
                var bytes = System.Buffers.ArrayPool<byte>.Shared.Rent(serializedSize);
                try
                {
                    var span = bytes.AsSpan(0, serializedSize);
                    Serialize(original, span);

                    Restore(target, span);
                }
                finally
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(bytes);
                }

                return;
            }

            Restore(target, Serialize(original));
        }
    }
}
