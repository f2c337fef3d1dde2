using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

/// <summary>
/// Number formatting configuration.
/// </summary>
[YamlObject]
public sealed partial record NumberFormat
{
    /// <summary>
    /// Gets hexadecimal upper case number format defaults.
    /// </summary>
    public static NumberFormat HexadecimalUpperCase => new() { Base = NumberBase.HexadecimalUpperCase, Prefix = "$" };

    /// <summary>
    /// Gets hexadecimal lower number format defaults.
    /// </summary>
    public static NumberFormat HexadecimalLowerCase => new() { Base = NumberBase.HexadecimalLowerCase, Prefix = "$" };

    /// <summary>
    /// Gets decimal number format defaults.
    /// </summary>
    public static NumberFormat Decimal => new() { Base = NumberBase.Decimal };

    /// <summary>
    /// Gets binary number format defaults.
    /// </summary>
    public static NumberFormat Binary => new() { Base = NumberBase.Binary, Prefix = "0b" };

    /// <summary>
    /// Gets the base of the number form.
    /// </summary>
    public NumberBase Base { get; init; } = NumberBase.Decimal;

    /// <summary>
    /// Gets the prefix of the number form.
    /// </summary>
    public string Prefix { get; init; } = "";
}
