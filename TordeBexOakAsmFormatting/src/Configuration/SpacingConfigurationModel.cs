/*
 * Holds spacing settings read from YAML with VYaml, which generates the formatter for this partial
 * record because of the YamlObject attribute. Each property stays null when its key is missing.
 */
using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

[YamlObject]
internal sealed partial record SpacingConfigurationModel
{
    public string? Indent { get; init; }
    /// <summary>
    /// Nullable booleans let the code tell an option that was left unset apart from one set to
    /// false.
    /// </summary>
    public bool? BeforeCommas { get; init; }
    public bool? AfterCommas { get; init; }
    public bool? AfterUnaryOperators { get; init; }
    public bool? AroundBinaryOperators { get; init; }
    public bool? InsideParentheses { get; init; }
}
