/*
 * Extension methods that append a number or a named node to a StringBuilder in a configured style,
 * used by the listeners to build the text of an assembly line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Numerics;
using System.Text;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting;

public static class FormattingExtensions
{
    /// <summary>
    /// Appends the format's prefix and then the digits. Hex and binary pad to the value's byte
    /// size: a one-byte value gets 2 hex or 8 binary digits, and a wider value at least 4 or 16.
    /// For example, byte 10 in upper-case hex gives the prefix then 0A, and ushort 10 gives 000A.
    /// Decimal has no padding, and any other base throws.
    /// </summary>
    [SuppressMessage("Performance", "CA1863:Use \'CompositeFormat\'", Justification = "Not using the invariant culture.")]
    internal static void Append<T>(this StringBuilder builder, T number, NumberFormat format)
        where T : IBinaryInteger<T>
    {
        builder.Append(format.Prefix);
        builder.Append(format.Base switch
                       {
                           NumberBase.HexadecimalUpperCase => number.GetByteCount() == 1
                                                                  ? number.ToString("X2", NumberFormatInfo.InvariantInfo)
                                                                  : number.ToString("X4", NumberFormatInfo.InvariantInfo),
                           NumberBase.HexadecimalLowerCase => number.GetByteCount() == 1
                                                                  ? number.ToString("x2", NumberFormatInfo.InvariantInfo)
                                                                  : number.ToString("x4", NumberFormatInfo.InvariantInfo),
                           NumberBase.Decimal => number.ToString(),
                           NumberBase.Binary => number.GetByteCount() == 1
                                                    ? number.ToString("b8", NumberFormatInfo.InvariantInfo)
                                                    : number.ToString("b16", NumberFormatInfo.InvariantInfo),
                           _ => throw new NotSupportedException($"The {nameof(NumberFormat)} {format} is not supported.")
                       });
    }

    /// <summary>
    /// Case.Upper writes the name exactly as stored, with no upper-casing. Case.Lower lowers each
    /// character using invariant rules, and any other value throws.
    /// </summary>
    internal static void Append(this StringBuilder builder, Ast.NamedNode named, Case @case)
    {
        switch (@case)
        {
            case Case.Upper:
                builder.Append(named.Name);
                break;

            case Case.Lower:
                foreach (var character in named.Name)
                {
                    builder.Append(char.ToLowerInvariant(character));
                }

                break;

            default:
                throw new NotSupportedException($"The {nameof(Case)} {@case} is not supported.");
        }
    }
}
