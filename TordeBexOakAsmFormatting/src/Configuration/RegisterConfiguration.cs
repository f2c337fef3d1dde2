/*
 * Register argument options: inherits the optional case and adds whether zero offsets are
 * included.
 */
using JetBrains.Annotations;
using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

[YamlObject]
public partial record RegisterConfiguration : OpcodeArgumentConfiguration;

[PublicAPI]
public partial record RegisterConfiguration
{
    public bool IncludeZeroOffsets { get; init; }
}
