/*
 * Converts a 6912-byte screen dump, made of 6144 bitmap bytes followed by 768 attribute bytes,
 * into a 256×192 PixelImage. Instance picks a vectorized or a fallback subclass, depending on
 * whether 256-bit vectors are hardware accelerated, and the subclass supplies ConvertRow. Every
 * stream and MemoryStream overload ends up in the span conversion. That conversion handles the
 * bitmap as three 2048-byte thirds of 64 lines each and passes each third to ConvertThird as eight
 * character rows.
 */
using System.Runtime.Intrinsics;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public abstract class ScreenConverter
{
    private const int Width = 256;
    private const int Height = 192;

    /// <summary>
    /// Chosen once, when the type is initialised, and shared by all callers.
    /// </summary>
    public static ScreenConverter Instance { get; } = Vector256.IsHardwareAccelerated
        ? new VectorizedScreenConverter()
        : new FallbackScreenConverter();

    private protected ScreenConverter()
    {
    }

    protected abstract void ConvertRow(Span<byte> result, nuint resultIndex, ReadOnlySpan<byte> screen, ReadOnlySpan<byte> attributes);

    public PixelImage Convert(Stream stream)
    {
        if (stream is MemoryStream memoryStream)
        {
            return Convert(memoryStream);
        }

        // Any other stream is copied from its current position into a new MemoryStream sized for
        // one screen dump.
        using var copy = new MemoryStream(6912);
        stream.CopyTo(copy);
        return Convert(copy);
    }

    public void Convert(Stream stream, PixelImage result)
    {
        if (stream is MemoryStream memoryStream)
        {
            Convert(memoryStream, result);
        }
        else
        {
            using var copy = new MemoryStream(6912);
            stream.CopyTo(copy);
            Convert(copy, result);
        }
    }

    /// <summary>
    /// The stream's contents are read from its start, ignoring Position; only the
    /// first 6912 bytes are read.
    /// </summary>
    public PixelImage Convert(MemoryStream stream) => Convert(GetContents(stream));

    public void Convert(MemoryStream stream, PixelImage result) => Convert(GetContents(stream), result);

    /// <summary>
    /// Uses the stream's own buffer when it is exposed, avoiding a copy; otherwise ToArray copies
    /// the contents.
    /// </summary>
    private static ReadOnlySpan<byte> GetContents(MemoryStream stream) =>
        stream.TryGetBuffer(out var buffer) ? buffer : stream.ToArray();

    public PixelImage Convert(ReadOnlySpan<byte> screen)
    {
        var result = new PixelImage(Width, Height);
        Convert(screen, result);
        return result;
    }

    public void Convert(ReadOnlySpan<byte> screen, PixelImage result)
    {
        // The target must be exactly 256×192, because rows are written at fixed offsets into
        // RawData.
        if (result.Width != Width || result.Height != Height)
        {
            throw new ArgumentException($"Value must be {Width} x {Height}.", nameof(result));
        }

        Convert(screen, result.RawData);
    }

    private void Convert(ReadOnlySpan<byte> screen, Span<byte> result)
    {
        if (screen.Length < 6912)
        {
            throw new ArgumentException($"Value must be at least 6912 bytes.", nameof(screen));
        }

        // 256 * 192 / 3 = 16384, the result offset at which each third begins.
        const int thirdResultSize = Width * Height / 3;

        // The attributes start after the 192 * 32 = 6144 bitmap bytes.
        var attributes = screen[(Height * (Width / 8))..];
        ConvertThird(result, 0, screen, attributes);

        screen = screen[2048..];
        // Each third has 8 rows of 32 attribute bytes, 256 in all, which equals Width.
        attributes = attributes[Width..];
        ConvertThird(result, thirdResultSize, screen, attributes);

        screen = screen[2048..];
        attributes = attributes[Width..];
        ConvertThird(result, thirdResultSize * 2, screen, attributes);
    }

    private void ConvertThird(Span<byte> result, nuint resultIndex, ReadOnlySpan<byte> screen, ReadOnlySpan<byte> attributes)
    {
        // Within a third, consecutive character rows are 32 bytes apart in both the bitmap and the
        // attributes, while the result moves on by 8 lines of 256, which is 2048.
        for (var i = 0; i < 8; i++)
        {
            ConvertRow(result, resultIndex, screen, attributes);
            screen = screen[32..];
            attributes = attributes[32..];
            resultIndex += Width * 8;
        }
    }
}
