using System.Runtime.Intrinsics;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

internal sealed class VectorizedScreenConverter : ScreenConverter
{
    /// <summary>
    /// Each of the four 8-byte lanes tests the bits of one screen byte, leftmost pixel (bit 7) first.
    /// </summary>
    private static readonly Vector256<byte> BitMasks = Vector256.Create(0x0102040810204080UL).AsByte();

    /// <summary>
    /// Draws one character row four cells (32 pixels, one vector) at a time: each screen, ink and paper byte is
    /// repeated over the 8 pixels of its cell and the set bits pick ink, the others paper.
    /// </summary>
    protected override void ConvertRow(Span<byte> result, nuint resultIndex, ReadOnlySpan<byte> screen, ReadOnlySpan<byte> attributes)
    {
        const int width = 256;
        const ulong repeat = 0x0101010101010101UL;

        for (var characterColumn = 0; characterColumn < 32; characterColumn += 4)
        {
            var ink = Vector256.Create(
                (byte)ScreenAttribute.GetInkPixelColour(attributes[characterColumn]) * repeat,
                (byte)ScreenAttribute.GetInkPixelColour(attributes[characterColumn + 1]) * repeat,
                (byte)ScreenAttribute.GetInkPixelColour(attributes[characterColumn + 2]) * repeat,
                (byte)ScreenAttribute.GetInkPixelColour(attributes[characterColumn + 3]) * repeat).AsByte();
            var paper = Vector256.Create(
                (byte)ScreenAttribute.GetPaperPixelColour(attributes[characterColumn]) * repeat,
                (byte)ScreenAttribute.GetPaperPixelColour(attributes[characterColumn + 1]) * repeat,
                (byte)ScreenAttribute.GetPaperPixelColour(attributes[characterColumn + 2]) * repeat,
                (byte)ScreenAttribute.GetPaperPixelColour(attributes[characterColumn + 3]) * repeat).AsByte();

            for (var row = 0; row < 8; row++)
            {
                // Successive pixel lines of a cell are 256 bytes apart in screen memory.
                var line = screen.Slice(row * 256 + characterColumn, 4);
                var pixels = Vector256.Create(line[0] * repeat, line[1] * repeat, line[2] * repeat, line[3] * repeat).AsByte();
                var set = Vector256.Equals(pixels & BitMasks, BitMasks);
                Vector256.ConditionalSelect(set, ink, paper).CopyTo(result[((int)resultIndex + row * width + characterColumn * 8)..]);
            }
        }
    }
}
