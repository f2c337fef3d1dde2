/*
 * Writes length zero bytes to a stream as padding, through a stack buffer.
 */
using System;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Serialization
{
    internal readonly ref partial struct StreamBinaryWriter
    {
        /// <summary>
        /// Writes length zero bytes of padding.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Skip(int length)
        {
            Span<byte> padding = stackalloc byte[length];
            // Clear keeps the padding zero even where locals are not zero-initialized.
            padding.Clear();
            Write(padding);
        }
    }
}
