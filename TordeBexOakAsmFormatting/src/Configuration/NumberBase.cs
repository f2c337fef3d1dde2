/*
 * Lists the number bases offered: hexadecimal in either letter case, decimal, or binary.
 */
namespace TordeBex.OakAsm.Formatting.Configuration;

public enum NumberBase
{
    HexadecimalUpperCase,
    HexadecimalLowerCase,
    Decimal,
    Binary
}
