/*
 * Checks that a FormattingConfiguration written to YAML reads back equal, both through a stream
 * and through its ToString text, and that an unknown enum value in YAML is refused with the YAML
 * serializer's exception.
 */
using TordeBex.OakAsm.Formatting.Configuration;
using VYaml.Serialization;
using Xunit;

namespace TordeBex.Oak.Tests.Formatting;

public class FormattingConfigurationTests
{
    [Fact]
    public void WrittenYamlReadsBackEqual()
    {
        // The with-expressions change settings at several nesting depths, so the round trip covers
        // values away from the Fuse defaults.
        var configuration = FormattingConfiguration.Fuse with
        {
            IncludeLocation = true,
            Spacing = FormattingConfiguration.Fuse.Spacing with { Indent = "\t" },
            Directives = new DirectiveConfiguration { Case = Case.Lower, Numbers = NumberFormat.Binary },
            Opcodes = FormattingConfiguration.Fuse.Opcodes with { Case = Case.Lower, Conditions = new OpcodeArgumentConfiguration { Case = Case.Upper } }
        };

        using var stream = new MemoryStream();
        configuration.Write(stream);
        // Write leaves the stream at its end, so it must be rewound before Read.
        stream.Position = 0;

        Assert.Equal(configuration, FormattingConfiguration.Read(stream));
        Assert.Equal(configuration, FormattingConfiguration.Read(configuration.ToString()!));
    }

    [Fact]
    public void UnknownValueIsRefused()
    {
        Assert.Throws<YamlSerializerException>(() => FormattingConfiguration.Read("defaults:\n  case: sideways\n"));
    }
}
