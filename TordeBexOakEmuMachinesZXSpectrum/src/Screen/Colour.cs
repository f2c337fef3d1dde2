namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

/// <summary>
/// The eight Spectrum colours in hardware order: the value is the border bits 0-2 of port 0xFE and the ink and paper
/// fields of an attribute byte.
/// </summary>
public enum Colour : byte
{
    Black,
    Blue,
    Red,
    Magenta,
    Green,
    Cyan,
    Yellow,
    White
}
