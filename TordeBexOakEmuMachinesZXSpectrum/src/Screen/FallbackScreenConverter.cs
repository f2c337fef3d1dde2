/*
 * Expands one character row of screen memory into eight pixel lines of 256 palette bytes each. For
 * each of the 32 character cells, it turns the cell's eight bitmap bytes into ink or paper bytes,
 * chosen by the cell's attribute.
 */
using System;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

internal sealed class FallbackScreenConverter : ScreenConverter
{
    protected override unsafe void ConvertRow(Span<byte> result, nuint resultIndex, ReadOnlySpan<byte> screen, ReadOnlySpan<byte> attributes)
    {
        const int width = 256;

        var screenIndex = 0;
        for (var characterColumn = 0; characterColumn < 32; characterColumn++)
        {
            var attribute = attributes[characterColumn];
            var ink = (byte)ScreenAttribute.GetInkPixelColour(attribute);
            var paper = (byte)ScreenAttribute.GetPaperPixelColour(attribute);
            for (var row = 0; row < 8; row++)
            {
                var screenByte = screen[screenIndex];
                for (var column = 0; column < 8; column++)
                {
                    // The most significant bit is the leftmost pixel, so the byte shifts left once
                    // per pixel.
                    result[Unsafe.As<nuint, int>(ref resultIndex)] = (screenByte & 0b1000_0000) != 0 ? ink : paper;
                    resultIndex++;
                    screenByte <<= 1;
                }

                // The next pixel line of the same cell is 256 bytes further on in memory, and the
                // result moves to the same cell's column on the next output line.
                screenIndex += 256;
                resultIndex += width - 8;
            }
            
            // After eight lines the index is 8×256 past the cell's first byte, so subtracting
            // 8×256−1 reaches the next cell's first byte. The result moves back to the top line, 8
            // pixels to the right.
            screenIndex -= 8 * 256 - 1;
            resultIndex -= width * 8 - 8;
        }
    }
}
