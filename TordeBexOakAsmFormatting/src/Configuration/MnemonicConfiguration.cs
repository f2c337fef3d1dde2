using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

/// <summary>
/// Mnemonic formatting configuration.
/// </summary>
[YamlObject]
public partial record MnemonicConfiguration
{
    /// <summary>
    /// Only derived records in this assembly can construct this, so a mnemonic configuration always
    /// comes as one of those derived types, never bare.
    /// </summary>
    private protected MnemonicConfiguration()
    {
    }

    /// <summary>
    /// Gets the case.
    /// </summary>
    /// <remarks>
    /// When <see langword="null"/> uses the opcode case defined in <see cref="DirectiveConfiguration"/> or
    /// <see cref="OpcodeConfiguration"/>.
    /// </remarks>
    public Case? Case { get; init; }

    /// <summary>
    /// Gets the number format.
    /// </summary>
    public NumberFormat? Numbers { get; init; }
}
