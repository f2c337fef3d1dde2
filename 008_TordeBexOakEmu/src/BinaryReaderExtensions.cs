using System;
using System.IO;

namespace TordeBex.OakEmu
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads once and throws EndOfStreamException when fewer than buffer.Length bytes arrive,
        /// so a partial read is treated as failure.
        /// </summary>
        public static void ReadExactly(this BinaryReader reader, Span<byte> buffer)
        {
            var read = reader.Read(buffer);
            if (read != buffer.Length)
            {
                throw new EndOfStreamException($"Expected to reader {buffer.Length} bytes but could only read {read}.");
            }
        }
    }
}
