/*
 * Extends mnemonic settings with how an opcode's bits, conditions, registers and relative jump
 * offsets are formatted.
 */
using JetBrains.Annotations;
using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

[YamlObject]
public sealed partial record OpcodeConfiguration : MnemonicConfiguration;

[PublicAPI]
public sealed partial record OpcodeConfiguration
{
    /// <summary>
    /// Each property here has a default, so a new instance is usable without setting any of them.
    /// </summary>
    public NumberFormat Bits { get; init; } = NumberFormat.Decimal;
    
    public OpcodeArgumentConfiguration Conditions { get; init; } = new();

    public RegisterConfiguration Registers { get; init; } = new();

    public RelativeJumpOffsetFormat RelativeJumpOffsetOffset { get; init; } = RelativeJumpOffsetFormat.Relative;
}
