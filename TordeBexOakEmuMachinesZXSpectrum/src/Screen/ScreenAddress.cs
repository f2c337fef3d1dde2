/*
 * Precomputes, for each pixel of a 256 by 192 screen, the byte holding it, its bit mask and its
 * attribute address, stored at x + y * 256.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public readonly record struct ScreenAddress(ushort PixelAddress, byte PixelMask, ushort AttributeAddress);

public static class ScreenAddressLookup
{
    private static readonly ScreenAddress[] Lookup = BuildLookup();

    private static ScreenAddress[] BuildLookup()
    {
        var result = new ScreenAddress[256 * 192];
        for (var x = 0; x < 256; x++)
        {
            for (var y = 0; y < 192; y++)
            {
                // For x = 10, y = 9, the address is 16384 + 256 + 32 + 1 = 16673, the mask is 0x80
                // >> 2 = 0x20, and the attribute is 22528 + 1 + 32 = 22561.
                var pixelAddress = 16384 + ((y & 192) << 5) + ((y & 7) << 8) + ((y & 56) << 2) + (x >> 3);
                var pixelMask = 0x80 >> (x % 8);
                var attrAddress = 22528 + (x / 8) + ((y / 8) * 32);
                result[x + (y * 256)] = new ScreenAddress((ushort)pixelAddress, (byte)pixelMask, (ushort)attrAddress);
            }
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ScreenAddress Get(int x, int y) => Lookup[(x) + (y * 256)];

    /// <summary>
    /// Skips Get's array bounds check, so x and y must already be in range.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ScreenAddress UnsafeGet(int x, int y) => Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(Lookup), (x) + (y * 256));
}
