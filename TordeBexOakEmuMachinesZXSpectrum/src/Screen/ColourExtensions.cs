/*
 * Turns a Colour into a PixelColour: normal colours keep their value and bright ones are shifted
 * up by 8.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public static class ColourExtensions
{
    public static PixelColour ToPixelColour(this Colour colour, bool bright) => bright ? colour.ToBrightPixelColour() : colour.ToNormalPixelColour();
        
    public static PixelColour ToNormalPixelColour(this Colour colour) => (PixelColour)colour;

    /// <summary>
    /// For example, colour value 2 becomes pixel colour 10.
    /// </summary>
    public static PixelColour ToBrightPixelColour(this Colour colour) => (PixelColour)(colour + 8);
}
