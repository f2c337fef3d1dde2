using System;
using System.IO;

namespace TordeBex.OakEmu
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads until buffer.Length bytes arrive and throws EndOfStreamException
        /// when the stream ends first.
        /// </summary>
        public static void ReadExactly(this BinaryReader reader, Span<byte> buffer)
        {
            var read = 0;
            int chunk;
            while (read < buffer.Length && (chunk = reader.Read(buffer.Slice(read))) > 0)
            {
                read += chunk;
            }
            if (read != buffer.Length)
            {
                throw new EndOfStreamException($"Expected to reader {buffer.Length} bytes but could only read {read}.");
            }
        }
    }
}
