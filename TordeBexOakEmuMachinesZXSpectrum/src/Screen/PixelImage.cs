using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

/// <summary>
/// Pixels are kept row-major in one array, one byte-sized PixelColour per pixel, at index x + y *
/// Width. For example, in a 256-wide image pixel (3, 2) is element 515.
/// </summary>
public sealed class PixelImage : IReadOnlyPixelImage
{
    private readonly PixelColour[] image;

    public byte[] ToBmp()
    {
        using var stream = new MemoryStream();

        WriteBmp(stream);

        return stream.ToArray();
    }

    public void SaveBmp(string path)
    {
        using var stream = File.Create(path);

        WriteBmp(stream);
    }

    public void WriteBmp(Stream stream)
    {
        WriteBmpHeader(stream);
        WriteBmpBody(stream);
    }

    private void WriteBmpHeader(Stream stream)
    {
        // See: https://www.digicamsoft.com/bmp/bmp.html

        // With padding bytes.
        var bitmapSizeInBytes = (Width * 3 + RowPadding) * Height;

        // 54 is the 14-byte file header plus the 40-byte DIB header. For 256x192 each row is 768
        // bytes with no padding, giving a bitmap of 147456 bytes and a file of 147510.
        var fileSizeInBytes = 54 + bitmapSizeInBytes;

        // leaveOpen is true so that disposing the writer leaves the stream usable for the body.
        // BinaryWriter is little-endian, as BMP needs. Unsuffixed literals such as 54 and 0x0 are
        // int and write four bytes; only the ushort casts produce two-byte fields.
        using var writer = new BinaryWriter(stream, System.Text.Encoding.ASCII, true);

        // Bitmap file header.

        // Offset 00h: Header Field: Size 2 bytes: The header field used to identify the BMP and DIB file is 0x42 0x4D in hexadecimal, same as BM in ASCII.
        writer.Write((byte)0x42);
        writer.Write((byte)0x4D);

        // Offset 02h: File Size UINT32.
        writer.Write(fileSizeInBytes);

        // Offset 06h: Reserved; actual value depends on the application that creates the image.
        writer.Write((ushort)0);

        // Offset 08h: Reserved; actual value depends on the application that creates the image.
        writer.Write((ushort)0);

        // Offset 0Ah:  Offset to start of Pixel Data UINT32: The offset, i.e. starting address, of the byte where the bitmap data can be found.
        writer.Write(54);

        // DIB Header.

        // Offset 0Eh: DIB Header Size UINT32.
        writer.Write(40);

        // Offset 12h: Width Int32: The width of bitmap in
        //             pixels.
        writer.Write(Width);

        // Offset 16h: Height Int32: The height of bitmap in
        //             pixels.
        writer.Write(Height);

        // Offset 1Ah: Number of Color Planes UInt16: The number of color planes must be 1.
        writer.Write((ushort)1);

        // Offset 1Ch: Bits per Pixel UINT16: The number of bits per pixel, which is the color depth of the image. Typical values are 1, 4, 8, 16, 24 and 32.
        writer.Write((ushort)24);

        // Offset 1Eh:  Compression method used UINT32: 0 = BI_RGB no pixel array compression used
        //                                              3 = BI_BITFIELDS 16,24 and 32 bitmaps may include optional color mask data.
        writer.Write(0x0);

        // Offset 22h: Image Size UINT32.
        writer.Write(bitmapSizeInBytes);

        // Offset 26h: Horizontal resolution of the image.
        writer.Write(0x0);

        // Offset 2Ah: Vertical resolution of the image.
        writer.Write(0x0);

        // Offset 2Eh: Number of colors in the color palette, or 0 to default to 2n.
        writer.Write(0x0);

        // Offset 32h: Number of important colors used, or 0 when every color is important; generally ignored.
        writer.Write(0x0);
    }

    private void WriteBmpBody(Stream stream)
    {
        // BMP pixel array.
        // Data is in order of bottom-to-top and left-to-right. The default color model is to use the BGR color space for representing a pixel color (default for Windows).
        Span<byte> rowPadding = stackalloc byte[RowPadding];

        // Start at the bottom.
        for (var y = Height - 1; y >= 0; y--)
        {
            // Write the row.
            for (var x = 0; x < Width; x++)
            {
                this[x, y].WriteBgr24(stream);
            }

            // Write any padding to make the row at a multiple of four.
            stream.Write(rowPadding);
        }
    }

    /// <summary>
    /// Bytes needed to round a row of 3 * Width up to a multiple of four, from 0 to 3. Width 5
    /// gives 15 % 4 = 3, so 1 byte of padding; width 256 needs none.
    /// </summary>
    private int RowPadding
    {
        get
        {
            var remainder = 3 * Width % 4;
            return remainder == 0 ? 0 : 4 - remainder;
        }
    }

    /// <summary>
    /// No argument checks. All pixels start at the enum's zero value.
    /// </summary>
    public PixelImage(int width, int height)
    {
        image = new PixelColour[width * height];
        Width = width;
        Height = height;
    }

    ReadOnlySpan<byte> IReadOnlyPixelImage.RawData => RawData;

    /// <summary>
    /// A byte view over the same array, not a copy, so writing through it changes the image.
    /// </summary>
    public Span<byte> RawData => MemoryMarshal.Cast<PixelColour, byte>(image.AsSpan());

    public int Width { get; }

    public int Height { get; }

    /// <summary>
    /// Only the whole array is bounds-checked. An x past Width reaches the next row instead of
    /// throwing.
    /// </summary>
    public PixelColour this[int x, int y]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => image[x + y * Width];
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => image[x + y * Width] = value;
    }

    /// <summary>
    /// No bounds checks at all; x and y must lie within Width and Height.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public PixelColour UnsafeGet(int x, int y)
    {
        return Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(image), x + y * Width);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void UnsafeSet(int x, int y, PixelColour colour)
    {
        Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(image), x + y * Width) = colour;
    }

    public PixelImage Crop(ScreenArea area)
    {
        return Crop(area.Left, area.Top, area.Width, area.Height);
    }

    public PixelImage Crop(int left, int top, int width, int height)
    {
        var result = new PixelImage(width, height);

        CropInto(left, top, result);

        return result;
    }

    /// <summary>
    /// Copies a block the size of target, taken from (left, top). Slice throws only when a row runs
    /// past the end of the array. A row that passes Width wraps into the following row.
    /// </summary>
    public void CropInto(int left, int top, PixelImage target)
    {
        var source = MemoryMarshal.Cast<PixelColour, byte>(image.AsSpan());
        var destination = target.RawData;
        var rowLength = target.Width;
        var height = target.Height;
        for (var row = 0; row < height; row++)
        {
            // Byte offsets equal pixel offsets because each pixel is one byte.
            var from = source.Slice((top + row) * Width + left, rowLength);
            var to = destination.Slice(row * rowLength, rowLength);
            from.CopyTo(to);
        }
    }

    public byte[] ToPixelColourBytes()
    {
        return RawData.ToArray();
    }

    public byte[] ToRgb24()
    {
        var result = new byte[Width * Height * 3];
        ref var target = ref MemoryMarshal.GetArrayDataReference(result);
        foreach (var colour in image)
        {
            colour.WriteRgb24(ref target);
            // After the last pixel the ref points just past the array and is never written
            // through.
            target = ref Unsafe.Add(ref target, 3);
        }

        return result;
    }

    public PixelImage Copy()
    {
        var copy = new PixelImage(Width, Height);
        RawData.CopyTo(copy.RawData);
        return copy;
    }

    public IEnumerator<PixelColour> GetEnumerator()
    {
        return ((IEnumerable<PixelColour>)image).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return image.GetEnumerator();
    }

    /// <summary>
    /// Dimensions are compared first because a 2x3 and a 3x2 image share the same raw length and
    /// could have equal bytes.
    /// </summary>
    public bool Equivalent(PixelImage other)
    {
        return Width == other.Width && Height == other.Height && RawData.SequenceEqual(other.RawData);
    }

    public byte[] ToPpm()
    {
        using var stream = new MemoryStream();

        WritePpm(stream);

        return stream.ToArray();
    }

    public void SavePpm(string path)
    {
        using var stream = File.Create(path);

        WritePpm(stream);
    }

    public void WritePpm(Stream stream)
    {
        WritePpmHeader(stream);
        WritePpmBody(stream);
    }

    private void WritePpmHeader(Stream stream)
    {
        // The header text must be flushed to the stream before the body writes bytes directly.
        // Disposing the writer at the end of this method does that, and leaveOpen keeps the stream
        // open.
        using var writer = new StreamWriter(stream, System.Text.Encoding.ASCII, -1, true);
        writer.NewLine = "\n";

        // P6 is the binary form, and a maximum of 255 means one byte per channel.
        writer.WriteLine("P6");
        writer.WriteLine($"{Width} {Height}");
        writer.WriteLine("255");
    }

    private void WritePpmBody(Stream stream)
    {
        // PPM pixel array.
        // Data is in order of top-to-bottom and left-to-right. The color model is to use the RGB color space for representing a pixel colour.
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                this[x, y].WriteRgb24(stream);
            }
        }
    }

    public byte[] ToTga()
    {
        using var stream = new MemoryStream();

        WriteTga(stream);

        return stream.ToArray();
    }

    public void SaveTga(string path)
    {
        using var stream = File.Create(path);

        WriteTga(stream);
    }

    public void WriteTga(Stream stream)
    {
        WriteTgaHeader(stream);
        WriteTgaBody(stream);
    }

    /// <summary>
    /// An 18-byte header whose multi-byte fields are little-endian. Descriptor 0 puts the origin at
    /// bottom-left, which is why the body writes rows bottom-up.
    /// </summary>
    private void WriteTgaHeader(Stream stream)
    {
        // 0: Length of image ID field.
        stream.WriteByte(0x00);

        // 1: Colour Map type.
        stream.WriteByte(0x0);

        // 2: Image Type (2 = uncompressed truecolor).
        stream.WriteByte(0x02);

        // 3-4: Index of first colour map entry.
        stream.WriteByte(0x00);
        stream.WriteByte(0x00);

        // 5-6: Count of colour map entries.
        stream.WriteByte(0x00);
        stream.WriteByte(0x00);

        // 7: Colour map entry size in bits.
        stream.WriteByte(0x00);

        // 8-9: Image X origin.
        stream.WriteByte(0x00);
        stream.WriteByte(0x00);

        // 10-11: Image Y origin.
        stream.WriteByte(0x00);
        stream.WriteByte(0x00);

        // 12-13: Image width.
        ushort width = (ushort)Width;
        // The field holds 16 bits, so only the low 16 bits of Width are written.
        stream.WriteByte(width.LeastSignificantByte());
        stream.WriteByte(width.MostSignificantByte());

        // 14-15: Image height.
        ushort height = (ushort)Height;
        stream.WriteByte(height.LeastSignificantByte());
        stream.WriteByte(height.MostSignificantByte());

        // 16: Pixel depth.
        stream.WriteByte(24);

        // 17: Image descriptor.
        stream.WriteByte(0x00);
    }

    /// <summary>
    /// Unlike BMP, rows carry no padding.
    /// </summary>
    private void WriteTgaBody(Stream stream)
    {
        // TGA pixel array.
        // Data is in order of bottom-to-top and left-to-right. The color model is to use the BGR color space for representing a pixel colour.
        for (var y = Height - 1; y >= 0; y--)
        {
            for (var x = 0; x < Width; x++)
            {
                this[x, y].WriteBgr24(stream);
            }
        }
    }
}
