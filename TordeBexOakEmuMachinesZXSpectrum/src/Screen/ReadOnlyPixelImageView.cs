/*
 * Presents a PixelImage as read-only by forwarding every member to it. RawData comes back as a
 * ReadOnlySpan, the indexer has only a getter, and no setters are exposed. As a ref struct, the
 * view can live only on the stack.
 */
using System.Collections;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public readonly ref struct ReadOnlyPixelImageView(PixelImage image) : IReadOnlyPixelImage
{
    public ReadOnlySpan<byte> RawData => image.RawData;

    public int Width => image.Width;

    public int Height => image.Height;

    public PixelColour this[int x, int y] => image[x, y];

    public PixelColour UnsafeGet(int x, int y) => image.UnsafeGet(x, y);

    public PixelImage Crop(ScreenArea area) => image.Crop(area);

    public PixelImage Crop(int left, int top, int width, int height) => image.Crop(left, top, width, height);

    public void CropInto(int left, int top, PixelImage target) => image.CropInto(left, top, target);

    public byte[] ToPixelColourBytes() => image.ToPixelColourBytes();

    public byte[] ToRgb24() => image.ToRgb24();

    /// <summary>
    /// Copy and Crop return new PixelImage instances, so changing them leaves the wrapped image as
    /// it was.
    /// </summary>
    public PixelImage Copy() => image.Copy();

    public bool Equivalent(PixelImage other) => image.Equivalent(other);

    public byte[] ToBmp() => image.ToBmp();

    public void SaveBmp(string path) => image.SaveBmp(path);

    public void WriteBmp(Stream stream) => image.WriteBmp(stream);

    public byte[] ToTga() => image.ToTga();

    public void SaveTga(string path) => image.SaveTga(path);

    public void WriteTga(Stream stream) => image.WriteTga(stream);

    public byte[] ToPpm() => image.ToPpm();

    public void SavePpm(string path) => image.SavePpm(path);

    public void WritePpm(Stream stream) => image.WritePpm(stream);

    public IEnumerator<PixelColour> GetEnumerator() => image.GetEnumerator();

    /// <summary>
    /// The cast reaches the wrapped image's explicitly implemented non-generic enumerator.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)image).GetEnumerator();
}
