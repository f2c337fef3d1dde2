/*
 * Maps each of the sixteen named PixelColour values to 8-bit red, green and blue channels and
 * emits them in several shapes: a tuple, three bytes written through a ref, three bytes written to
 * a stream in RGB or BGR order, and a System.Drawing.Color. Every route uses the same table.
 * Ordinary colours use 0xC0 for each lit channel and bright ones use 0xFF, and black and bright
 * black are both 0,0,0. The public methods choose the channel values with a switch and pass them
 * to private inlined writers that only place bytes. Any value outside the named members throws
 * InvalidEnumArgumentException carrying the raw byte from ToByte.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public static class PixelColourExtensions
{
    /// <summary>
    /// Reinterprets the enum's storage in place and returns the byte at its start, with no range
    /// check; the exception paths below use it to report the offending raw value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte ToByte(this PixelColour colour)
    {
        return Unsafe.As<PixelColour, byte>(ref colour);
    }

    /// <summary>Gets whether <see cref="PixelColour"/> is a bright colour.</summary>
    public static bool IsBright(this PixelColour colour)
    {
        // Compares the numeric value, cast to byte, against 8, so any value of 8 or more counts as
        // bright, including values that are not named members.
        return (byte)colour >= 8;
    }

    /// <summary>Converts a <see cref="PixelColour"/> into the values of the bytes it represents in an RGB24 colour model.</summary>
    public static (byte Red, byte Green, byte Blue) ToRgb24(this PixelColour colour)
    {
        // Channels come back in red, green, blue order; for example Magenta gives (192, 0, 192)
        // and BrightMagenta gives (255, 0, 255).
        return colour switch
        {
            PixelColour.Black => (0, 0, 0),
            PixelColour.Blue => (0, 0, 192),
            PixelColour.Red => (192, 0, 0),
            PixelColour.Magenta => (192, 0, 192),
            PixelColour.Green => (0, 192, 0),
            PixelColour.Cyan => (0, 192, 192),
            PixelColour.Yellow => (192, 192, 0),
            PixelColour.White => (192, 192, 192),
            PixelColour.BrightBlack => (0, 0, 0),
            PixelColour.BrightBlue => (0, 0, 255),
            PixelColour.BrightRed => (255, 0, 0),
            PixelColour.BrightMagenta => (255, 0, 255),
            PixelColour.BrightGreen => (0, 255, 0),
            PixelColour.BrightCyan => (0, 255, 255),
            PixelColour.BrightYellow => (255, 255, 0),
            PixelColour.BrightWhite => (255, 255, 255),
            _ => throw new InvalidEnumArgumentException(nameof(colour), colour.ToByte(), typeof(PixelColour))
        };
    }

    /// <summary>
    /// Writes to target, target + 1 and target + 2 with no bounds check, so the caller must own
    /// three writable bytes from target; PixelImage.ToRgb24 sizes its buffer at Width * Height * 3
    /// and advances the ref by three after each pixel.
    /// </summary>
    public static void WriteRgb24(this PixelColour colour, ref byte target)
    {
        switch (colour)
        {
            // These hex values match ToRgb24's tuples: 0xC0 is 192 and 0xFF is 255.
            case PixelColour.Black: WriteRgb24(0x00, 0x00, 0x00, ref target); break;
            case PixelColour.Blue: WriteRgb24(0x00, 0x00, 0xC0, ref target); break;
            case PixelColour.Red: WriteRgb24(0xC0, 0x00, 0x00, ref target); break;
            case PixelColour.Magenta: WriteRgb24(0xC0, 0x00, 0xC0, ref target); break;
            case PixelColour.Green: WriteRgb24(0x00, 0xC0, 0x00, ref target); break;
            case PixelColour.Cyan: WriteRgb24(0x00, 0xC0, 0xC0, ref target); break;
            case PixelColour.Yellow: WriteRgb24(0xC0, 0xC0, 0x00, ref target); break;
            case PixelColour.White: WriteRgb24(0xC0, 0xC0, 0xC0, ref target); break;
            case PixelColour.BrightBlack: WriteRgb24(0x00, 0x00, 0x00, ref target); break;
            case PixelColour.BrightBlue: WriteRgb24(0x00, 0x00, 0xFF, ref target); break;
            case PixelColour.BrightRed: WriteRgb24(0xFF, 0x00, 0x00, ref target); break;
            case PixelColour.BrightMagenta: WriteRgb24(0xFF, 0x00, 0xFF, ref target); break;
            case PixelColour.BrightGreen: WriteRgb24(0x00, 0xFF, 0x00, ref target); break;
            case PixelColour.BrightCyan: WriteRgb24(0x00, 0xFF, 0xFF, ref target); break;
            case PixelColour.BrightYellow: WriteRgb24(0xFF, 0xFF, 0x00, ref target); break;
            case PixelColour.BrightWhite: WriteRgb24(0xFF, 0xFF, 0xFF, ref target); break;
            // An unknown value reaches here before any byte is written, so target is left
            // untouched.
            default: throw new InvalidEnumArgumentException(nameof(colour), colour.ToByte(), typeof(PixelColour));
        }
    }

    /// <summary>
    /// Each pixel becomes three WriteByte calls in red, green, blue order; PixelImage's PPM body
    /// calls this for every pixel from top to bottom.
    /// </summary>
    public static void WriteRgb24(this PixelColour colour, Stream stream)
    {
        switch (colour)
        {
            case PixelColour.Black: WriteRgb24(stream, 0x00, 0x00, 0x00); break;
            case PixelColour.Blue: WriteRgb24(stream, 0x00, 0x00, 0xC0); break;
            case PixelColour.Red: WriteRgb24(stream, 0xC0, 0x00, 0x00); break;
            case PixelColour.Magenta: WriteRgb24(stream, 0xC0, 0x00, 0xC0); break;
            case PixelColour.Green: WriteRgb24(stream, 0x00, 0xC0, 0x00); break;
            case PixelColour.Cyan: WriteRgb24(stream, 0x00, 0xC0, 0xC0); break;
            case PixelColour.Yellow: WriteRgb24(stream, 0xC0, 0xC0, 0x00); break;
            case PixelColour.White: WriteRgb24(stream, 0xC0, 0xC0, 0xC0); break;
            case PixelColour.BrightBlack: WriteRgb24(stream, 0x00, 0x00, 0x00); break;
            case PixelColour.BrightBlue: WriteRgb24(stream, 0x00, 0x00, 0xFF); break;
            case PixelColour.BrightRed: WriteRgb24(stream, 0xFF, 0x00, 0x00); break;
            case PixelColour.BrightMagenta: WriteRgb24(stream, 0xFF, 0x00, 0xFF); break;
            case PixelColour.BrightGreen: WriteRgb24(stream, 0x00, 0xFF, 0x00); break;
            case PixelColour.BrightCyan: WriteRgb24(stream, 0x00, 0xFF, 0xFF); break;
            case PixelColour.BrightYellow: WriteRgb24(stream, 0xFF, 0xFF, 0x00); break;
            case PixelColour.BrightWhite: WriteRgb24(stream, 0xFF, 0xFF, 0xFF); break;
            // Throws before writing, so nothing reaches the stream for an unknown value.
            default: throw new InvalidEnumArgumentException(nameof(colour), colour.ToByte(), typeof(PixelColour));
        }
    }

    /// <summary>
    /// Uses the same channel values as the RGB writers, and only the byte order differs;
    /// PixelImage's BMP and TGA bodies depend on that order.
    /// </summary>
    public static void WriteBgr24(this PixelColour colour, Stream stream)
    {
        switch (colour)
        {
            // Arguments are still passed as red, green, blue; the private WriteBgr24 reverses
            // them, so Blue puts 0xC0, 0x00, 0x00 on the stream.
            case PixelColour.Black: WriteBgr24(stream, 0x00, 0x00, 0x00); break;
            case PixelColour.Blue: WriteBgr24(stream, 0x00, 0x00, 0xC0); break;
            case PixelColour.Red: WriteBgr24(stream, 0xC0, 0x00, 0x00); break;
            case PixelColour.Magenta: WriteBgr24(stream, 0xC0, 0x00, 0xC0); break;
            case PixelColour.Green: WriteBgr24(stream, 0x00, 0xC0, 0x00); break;
            case PixelColour.Cyan: WriteBgr24(stream, 0x00, 0xC0, 0xC0); break;
            case PixelColour.Yellow: WriteBgr24(stream, 0xC0, 0xC0, 0x00); break;
            case PixelColour.White: WriteBgr24(stream, 0xC0, 0xC0, 0xC0); break;
            case PixelColour.BrightBlack: WriteBgr24(stream, 0x00, 0x00, 0x00); break;
            case PixelColour.BrightBlue: WriteBgr24(stream, 0x00, 0x00, 0xFF); break;
            case PixelColour.BrightRed: WriteBgr24(stream, 0xFF, 0x00, 0x00); break;
            case PixelColour.BrightMagenta: WriteBgr24(stream, 0xFF, 0x00, 0xFF); break;
            case PixelColour.BrightGreen: WriteBgr24(stream, 0x00, 0xFF, 0x00); break;
            case PixelColour.BrightCyan: WriteBgr24(stream, 0x00, 0xFF, 0xFF); break;
            case PixelColour.BrightYellow: WriteBgr24(stream, 0xFF, 0xFF, 0x00); break;
            case PixelColour.BrightWhite: WriteBgr24(stream, 0xFF, 0xFF, 0xFF); break;
            default: throw new InvalidEnumArgumentException(nameof(colour), colour.ToByte(), typeof(PixelColour));
        }
    }

    /// <summary>
    /// Alpha is fixed at 255, so every result is opaque, and the channels follow the same table as
    /// ToRgb24.
    /// </summary>
    public static Color ToColor(this PixelColour colour)
    {
        return colour switch
        {
            PixelColour.Black => Color.FromArgb(255, 0x00, 0x00, 0x00),
            PixelColour.Blue => Color.FromArgb(255, 0x00, 0x00, 0xC0),
            PixelColour.Red => Color.FromArgb(255, 0xC0, 0x00, 0x00),
            PixelColour.Magenta => Color.FromArgb(255, 0xC0, 0x00, 0xC0),
            PixelColour.Green => Color.FromArgb(255, 0x00, 0xC0, 0x00),
            PixelColour.Cyan => Color.FromArgb(255, 0x00, 0xC0, 0xC0),
            PixelColour.Yellow => Color.FromArgb(255, 0xC0, 0xC0, 0x00),
            PixelColour.White => Color.FromArgb(255, 0xC0, 0xC0, 0xC0),
            PixelColour.BrightBlack => Color.FromArgb(255, 0x00, 0x00, 0x00),
            PixelColour.BrightBlue => Color.FromArgb(255, 0x00, 0x00, 0xFF),
            PixelColour.BrightRed => Color.FromArgb(255, 0xFF, 0x00, 0x00),
            PixelColour.BrightMagenta => Color.FromArgb(255, 0xFF, 0x00, 0xFF),
            PixelColour.BrightGreen => Color.FromArgb(255, 0x00, 0xFF, 0x00),
            PixelColour.BrightCyan => Color.FromArgb(255, 0x00, 0xFF, 0xFF),
            PixelColour.BrightYellow => Color.FromArgb(255, 0xFF, 0xFF, 0x00),
            PixelColour.BrightWhite => Color.FromArgb(255, 0xFF, 0xFF, 0xFF),
            _ => throw new InvalidEnumArgumentException(nameof(colour), colour.ToByte(), typeof(PixelColour))
        };
    }

    /// <summary>
    /// Red goes to target itself and the next two bytes are reached through Unsafe.Add, which steps
    /// by single bytes because target is a ref byte.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteRgb24(byte red, byte green, byte blue, ref byte target)
    {
        target = red;
        Unsafe.Add(ref target, 1) = green;
        Unsafe.Add(ref target, 2) = blue;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteRgb24(Stream stream, byte red, byte green, byte blue)
    {
        stream.WriteByte(red);
        stream.WriteByte(green);
        stream.WriteByte(blue);
    }

    /// <summary>
    /// Parameters keep red, green, blue order to match the callers, while the stream receives blue
    /// first and red last.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteBgr24(Stream stream, byte red, byte green, byte blue)
    {
        stream.WriteByte(blue);
        stream.WriteByte(green);
        stream.WriteByte(red);
    }
}
