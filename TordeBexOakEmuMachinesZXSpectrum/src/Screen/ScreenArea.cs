/*
 * A rectangle given by left, top, width and height; Right and Bottom are exclusive edges, and Full
 * covers the whole display.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public readonly record struct ScreenArea(int Left, int Top, int Width, int Height)
{
    public static readonly ScreenArea Full = new(0, 0, ZXSpectrumScreen.DisplayWidth, ZXSpectrumScreen.DisplayHeight);

    public int Right => Left + Width;

    public int Bottom => Top + Height;
}
