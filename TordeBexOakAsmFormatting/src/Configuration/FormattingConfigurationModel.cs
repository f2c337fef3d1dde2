using System.Diagnostics.Contracts;
using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

/// <summary>
/// The formatting configuration model.
/// </summary>
/// <remarks>
/// This is a model used for deserializing configuration. Create a <see cref="FormattingConfiguration"/> to validate
/// and use it.
/// </remarks>
[YamlObject]
internal sealed partial record FormattingConfigurationModel
{
    /// <summary>
    /// Gets a value indicating whether to include the <see cref="Location"/> in the result when formatting.
    /// </summary>
    public bool IncludeLocation { get; init; }

    /// <summary>
    /// Gets the defaults configuration.
    /// </summary>
    public DefaultConfiguration? Defaults { get; init; }

    /// <summary>
    /// Gets the directive configuration.
    /// </summary>
    public DirectiveConfiguration? Directives { get; init; }

    /// <summary>
    /// Gets the opcode configuration.
    /// </summary>
    public OpcodeConfiguration? Opcodes { get; init; }

    /// <summary>
    /// Gets the spacing configuration.
    /// </summary>
    public SpacingConfigurationModel? Spacing { get; init; }
}
