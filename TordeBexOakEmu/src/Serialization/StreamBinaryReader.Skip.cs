using System;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Serialization
{
    internal readonly ref partial struct StreamBinaryReader
    {
        /// <summary>
        /// Reads and drops length bytes, so it works on streams that cannot seek; throws at the end of the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Skip(int length)
        {
            Span<byte> skipped = stackalloc byte[length];
            Read(skipped);
        }
    }
}
