/*
 * Splits a combined Keys value into its single-bit flags, checking bits 0 to 39 in ascending
 * order. ToJoinedString joins their names with " + ", so two pressed keys give two names joined by
 * a plus.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum;

public static class KeysExtensions
{
    public static IEnumerable<Keys> EnumerateSingleKeys(this Keys keys)
    {
        for (var bit = 0; bit <= 39; bit++)
        {
            var value = 1UL << bit;
            var key = Unsafe.As<ulong, Keys>(ref value);
            if (keys.HasFlag(key))
            {
                yield return key;
            }
        }
    }

    public static string ToJoinedString(this Keys keys)
        => string.Join(" + ", keys.EnumerateSingleKeys());
}
