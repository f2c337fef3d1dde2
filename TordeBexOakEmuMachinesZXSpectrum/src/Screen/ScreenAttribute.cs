/*
 * Wraps a display attribute byte whose bits 0–2 hold ink, bits 3–5 paper, bit 6 bright and bit 7
 * flash. The static constructor precomputes three tables indexed by that byte, so render code can
 * turn an attribute into a PixelColour without branching. The bright bit is shifted down by 3, so
 * it adds 8 to the colour index. The flash table also takes the flash phase and whether the pixel
 * bit is set, and gives paper for set pixels and ink for unset ones when a flashing attribute is
 * in its inverted phase. Equality and hashing use only the raw byte.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public readonly struct ScreenAttribute : IEquatable<ScreenAttribute>
{
    private static readonly PixelColour[] inkPixelColours;
    private static readonly PixelColour[] paperPixelColours;
    private static readonly PixelColour[] flashPixelColours;

    static ScreenAttribute()
    {
        inkPixelColours = new PixelColour[256];
        paperPixelColours = new PixelColour[256];
        // Four entries per attribute, indexed as value << 2 | phase << 1 | set; for example value
        // 0x87, phase 1, set 1 gives index 0x21F.
        flashPixelColours = new PixelColour[1024];
        for (var i = 0; i < inkPixelColours.Length; i++)
        {
            var bright = ((i & 0x40) >> 3);
            var ink = (PixelColour)((i & 0b111) + bright);
            var paper = (PixelColour)(((i & 0b111000) >> 3) + bright);
            var flash = (i & 0x80) != 0;

            inkPixelColours[i] = ink;
            paperPixelColours[i] = paper;
            for (var flashOnOff = 0; flashOnOff <= 1; flashOnOff ++)
            {
                for (var setNotSet = 0; setNotSet <= 1; setNotSet ++)
                {
                    var set = setNotSet != 0;
                    // Only attributes with bit 7 set swap ink and paper, and only in phase 1.
                    if (flash && flashOnOff != 0)
                    {
                        set = !set;
                    }

                    flashPixelColours[(i << 2) | flashOnOff << 1 | setNotSet] = set ? ink : paper;
                }
            }
        }
    }

    public ScreenAttribute(byte value)
    {
        Value = value;
    }

    /// <summary>
    /// Ink and paper are expected in 0–7; they are not masked, so larger values would overlap the
    /// neighbouring bits.
    /// </summary>
    public ScreenAttribute(Colour ink, Colour paper, bool bright, bool flash = false)
    {
        var value = (int)ink;
        value |= (int)paper << 3;
        // The bool is read as a byte of 0 or 1 and placed directly at its bit.
        value |= Unsafe.As<bool, byte>(ref bright) << 6;
        value |= Unsafe.As<bool, byte>(ref flash) << 7;
        Value = (byte)value;
    }

    public byte Value { get; }

    /// <summary>
    /// Reinterprets the masked three bits as a Colour value without a conversion check.
    /// </summary>
    public Colour Ink => Unsafe.As<byte, Colour>(ref Unsafe.AsRef((byte)(Value & 0b00000111)));
    public PixelColour InkPixelColour { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => GetInkPixelColour(Value); }

    public Colour Paper => Unsafe.As<byte, Colour>(ref Unsafe.AsRef((byte)((Value & 0b00111000) >> 3)));
    public PixelColour PaperPixelColour { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => GetPaperPixelColour(Value); }

    public bool Bright => Unsafe.As<byte, bool>(ref Unsafe.AsRef((byte)((Value & 0b01000000) >> 6)));

    public bool Flash => Unsafe.As<byte, bool>(ref Unsafe.AsRef((byte)((Value & 0b10000000) >> 7)));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static PixelColour GetInkPixelColour(byte value)
    {
        // No bounds check is needed because a byte index is always within the 256-entry table.
        return Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(inkPixelColours), value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static PixelColour GetPaperPixelColour(byte value)
    {
        return Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(paperPixelColours), value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static PixelColour GetPixelColour(byte value, bool set, bool flash)
    {
        // The highest index is 255 << 2 | 2 | 1 = 1023, the last entry of the 1024-entry table.
        var index = (value << 2) | Unsafe.As<bool, byte>(ref flash) << 1 | Unsafe.As<bool, byte>(ref set);

        return Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(flashPixelColours), index);
    }
public bool Equals(ScreenAttribute other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is ScreenAttribute other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public static bool operator ==(ScreenAttribute left, ScreenAttribute right) => left.Equals(right);

    public static bool operator !=(ScreenAttribute left, ScreenAttribute right) => !(left == right);

    public override string ToString()
    {
        var builder = new StringBuilder("Ink: ");
        builder.Append(Ink);
        builder.Append(", Paper: ");
        builder.Append(Paper);
        if (Bright)
        {
            builder.Append(", Bright");
        }
        if (Flash)
        {
            builder.Append(", Flash");
        }

        return builder.ToString();
    }
}
