namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

/// <summary>
/// One pixel of an image: the eight <see cref="Colour"/>s, then their bright forms 8 places above them.
/// </summary>
public enum PixelColour : byte
{
    Black,
    Blue,
    Red,
    Magenta,
    Green,
    Cyan,
    Yellow,
    White,
    BrightBlack,
    BrightBlue,
    BrightRed,
    BrightMagenta,
    BrightGreen,
    BrightCyan,
    BrightYellow,
    BrightWhite
}
