namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

/// <summary>
/// Read-only pixels of a Speccy screen.
/// </summary>
public interface IReadOnlyPixelImage : IEnumerable<PixelColour>
{
    /// <summary>
    /// A read-only view over the pixel data.
    /// </summary>
    ReadOnlySpan<byte> RawData { get; }

    /// <summary>
    /// Width of the image.
    /// </summary>
    int Width { get; }

    /// <summary>
    /// Height of the image.
    /// </summary>
    int Height { get; }

    /// <summary>
    /// Gets a <see cref="PixelColour"/> at the specified coordinates.
    /// </summary>
    PixelColour this[int x, int y] { get; }

    /// <summary>
    /// Gets a <see cref="PixelColour"/> at the specified coordinates without checking any arguments.
    /// </summary>
    /// <remarks>
    /// This method must only be used when you are sure the inputs are within bounds, for example in a loop checking the
    /// Width or Height properties.
    /// For a safe version use <see cref="this[int,int]"/>.
    /// </remarks>
    /// <param name="x"></param>
    /// <param name="y"></param>
    PixelColour UnsafeGet(int x, int y);

    /// <summary>
    /// Create a new screen image by cropping the current image.
    /// </summary>
    /// <param name="area"></param>
    PixelImage Crop(ScreenArea area);

    /// <summary>
    /// Create a new screen image by cropping the current image.
    /// </summary>
    /// <param name="left"></param>
    /// <param name="top"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    PixelImage Crop(int left, int top, int width, int height);

    /// <summary>
    /// Crops a region of the pixel data and copies it to the target image.
    /// </summary>
    /// <param name="left"></param>
    /// <param name="top"></param>
    /// <param name="target"></param>
    void CropInto(int left, int top, PixelImage target);

    /// <summary>
    /// Raw extracted pixel colour data.
    /// </summary>
    byte[] ToPixelColourBytes();

    /// <summary>
    /// Gets the pixels in RGB24 format, three bytes per pixel.
    /// </summary>
    byte[] ToRgb24();

    /// <summary>
    /// Creates an independent copy of the current screen data.
    /// </summary>
    PixelImage Copy();

    /// <summary>
    /// Determines whether this image is equivalent to another image.
    /// </summary>
    bool Equivalent(PixelImage other);

    /// <summary>
    /// Save to a bitmap as a <see cref="ToRgb24"/> style output.
    /// </summary>
    byte[] ToBmp();

    /// <summary>
    /// Save to a bitmap as a <see cref="ToRgb24"/> style output.
    /// </summary>
    void SaveBmp(string path);

    /// <summary>
    /// Write to a bitmap as a <see cref="ToRgb24"/> style output.
    /// </summary>
    void WriteBmp(Stream stream);

    /// <summary>
    /// Save to a TGA as a <see cref="ToRgb24"/> style output.
    /// </summary>
    byte[] ToTga();

    /// <summary>
    /// Save to a TGA as a <see cref="ToRgb24"/> style output.
    /// </summary>
    void SaveTga(string path);

    /// <summary>
    /// Write to a TGA as a <see cref="ToRgb24"/> style output.
    /// </summary>
    void WriteTga(Stream stream);

    /// <summary>
    /// Save to a PPM as a <see cref="ToRgb24"/> style output.
    /// </summary>
    byte[] ToPpm();

    /// <summary>
    /// Save to a PPM as a <see cref="ToRgb24"/> style output.
    /// </summary>
    void SavePpm(string path);

    /// <summary>
    /// Write to a PPM as a <see cref="ToRgb24"/> style output.
    /// </summary>
    void WritePpm(Stream stream);
}
