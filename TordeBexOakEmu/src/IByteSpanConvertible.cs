/*
 * Exposes an implementer's contents as a writable byte span.
 */
using System;

namespace TordeBex.OakEmu
{
    public interface IByteSpanConvertible
    {
        Span<byte> AsSpan();
    }
}
