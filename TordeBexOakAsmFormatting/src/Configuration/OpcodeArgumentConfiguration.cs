/*
 * Holds YAML-loaded formatting options for an opcode argument, currently just an optional case.
 */
using JetBrains.Annotations;
using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

[YamlObject]
public partial record OpcodeArgumentConfiguration;

[PublicAPI]
public partial record OpcodeArgumentConfiguration
{
    public Case? Case { get; init; }
}
