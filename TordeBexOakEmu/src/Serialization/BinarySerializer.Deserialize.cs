/*
 * Deserializes a value from bytes by wrapping them in a span reader and calling the type's static
 * BinaryDeserialize.
 */
using System;

namespace TordeBex.OakEmu.Serialization
{
    public static partial class BinarySerializer
    {
        public static T Deserialize<T>(ReadOnlySpan<byte> bytes)
            where T : IBinaryDeserializable<T>
        {
            var reader = new SpanBinaryReader(bytes);
            return T.BinaryDeserialize(ref reader);
        }

        /// <summary>
        /// Reads from a reader the caller already holds, so reading continues at that reader's
        /// current position.
        /// </summary>
        internal static T Deserialize<T, TReader>(ref TReader reader)
            where T : IBinaryDeserializable<T>
            where TReader : IBinaryReader, allows ref struct =>
            T.BinaryDeserialize(ref reader);
    }
}
