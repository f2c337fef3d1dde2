using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

/// <summary>
/// Settings used wherever a directive or opcode leaves its own unset.
/// </summary>
[YamlObject]
public sealed partial record DefaultConfiguration
{
    /// <summary>
    /// Gets the case; upper keeps names as the definitions give them.
    /// </summary>
    public Case Case { get; init; } = Case.Upper;

    /// <summary>
    /// Gets the number format, upper case hexadecimal with a "$" prefix.
    /// </summary>
    public NumberFormat Numbers { get; init; } = NumberFormat.HexadecimalUpperCase;
}
