/*
 * Immutable spacing options mapped to YAML by VYaml with lowerCamelCase keys, such as
 * aroundBinaryOperators.
 */
using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

[YamlObject(NamingConvention.LowerCamelCase)]
public sealed partial record SpacingConfiguration
{
    public string Indent { get; init; } = "    ";

    /// <summary>
    /// Flags without an initializer default to false, so only AfterCommas and AroundBinaryOperators
    /// start true.
    /// </summary>
    public bool BeforeCommas { get; init; }

    public bool AfterCommas { get; init; } = true;

    public bool AfterUnaryOperators { get; init; }

    public bool AroundBinaryOperators { get; init; } = true;

    public bool InsideParentheses { get; init; }
}
