using VYaml.Annotations;

namespace TordeBex.OakAsm.Formatting.Configuration;

[YamlObject]
public sealed partial record DirectiveConfiguration : MnemonicConfiguration;
