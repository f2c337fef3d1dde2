/*
 * Holds the formatter's settings as an immutable record that round-trips through YAML with VYaml.
 * Writing serializes the record as it stands. Reading goes through a looser model type whose
 * sections may be absent. The ApplyDefaults overloads then rebuild a complete configuration,
 * taking every missing section or value from a default-constructed instance. Fuse is a ready-made
 * preset built the same way from the defaults.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using VYaml.Annotations;
using VYaml.Parser;
using VYaml.Serialization;

namespace TordeBex.OakAsm.Formatting.Configuration;

/// <summary>
/// Configuration for formatting.
/// </summary>
[YamlObject]
public sealed partial record FormattingConfiguration
{
    /// <summary>
    /// Preset that uses uppercase hexadecimal with no prefix, absolute relative-jump offsets and
    /// explicit zero register offsets, with no spaces after commas or around binary operators.
    /// Every other setting keeps the initializer defaults.
    /// </summary>
    public static readonly FormattingConfiguration Fuse = new()
    {
        Defaults = new DefaultConfiguration
        {
            Numbers = new NumberFormat
            {
                Base = NumberBase.HexadecimalUpperCase,
                Prefix = ""
            }
        },
        Opcodes = new OpcodeConfiguration
        {
            RelativeJumpOffsetOffset = RelativeJumpOffsetFormat.Absolute,
            Registers = new RegisterConfiguration
            {
                IncludeZeroOffsets = true
            }
        },
        Spacing = new SpacingConfiguration
        {
            AfterCommas = false,
            AroundBinaryOperators = false
        }
    };

    /// <summary>
    /// Gets a value indicating whether to include the source location comment, e.g. [file:line:column], in formatted output.
    /// </summary>
    public bool IncludeLocation { get; init; }

    /// <summary>
    /// Gets or sets default configuration.
    /// </summary>
    public DefaultConfiguration Defaults { get; init; } = new();

    /// <summary>
    /// Gets or sets directive configuration.
    /// </summary>
    public DirectiveConfiguration Directives { get; init; } = new();

    /// <summary>
    /// Gets or sets opcode configuration.
    /// </summary>
    public OpcodeConfiguration Opcodes { get; init; } = new();

    /// <summary>
    /// Gets or sets spacing configuration.
    /// </summary>
    public SpacingConfiguration Spacing { get; init; } = new();

    /// <summary>
    /// Writes this configuration as YAML to the specified <see cref="Stream" />.
    /// </summary>
    /// <param name="stream">The stream to write the configuration to.</param>
    public void Write(Stream stream)
    {
        // Serializes every section, including ones still equal to their defaults, so written files
        // list all settings explicitly.
        var yaml = YamlSerializer.SerializeToString(this);

        // leaveOpen keeps the caller's stream usable after the writer is disposed at the end of
        // the method, which flushes the text into it.
        using var writer = new StreamWriter(stream, leaveOpen: true);
        writer.Write(yaml);
    }

    /// <summary>
    /// Reads a <see cref="FormattingConfiguration" /> from the specified YAML string.
    /// </summary>
    /// <param name="yaml">The configuration as a string of YAML.</param>
    /// <returns>The read configuration.</returns>
    [UnconditionalSuppressMessage(
        "AOT",
        "IL3050:Calling members annotated with 'RequiresDynamicCodeAttribute' can break functionality when AOT compiling.",
        Justification = """
                        AOT safety is achieved by annotating types that require dynamic code with [YamlObject]. These have source generated formatters.
                        VYaml's suppressions are messages along the lines of:
                        
                        Using member 'VYaml.Annotations.VYamlAttributeBase.FormatterType.get' which has 'RequiresDynamicCodeAttribute' can break functionality when AOT compiling.
                        """)]
    public static FormattingConfiguration Read(string yaml)
    {
        // The string is turned into UTF-8 bytes for the byte-based deserializer; any parse failure
        // propagates as an exception from here.
        var raw = YamlSerializer.Deserialize<FormattingConfigurationModel>(Encoding.UTF8.GetBytes(yaml));

        // A null document result becomes an all-default configuration instead of being passed to
        // ApplyDefaults.
        return raw == null
            ? new FormattingConfiguration()
            : ApplyDefaults(raw);
    }

    /// <summary>
    /// Reads a <see cref="FormattingConfiguration" /> from the specified <paramref name="stream" />.
    /// </summary>
    /// <param name="stream">The stream to read.</param>
    /// <returns>The read configuration.</returns>
    [UnconditionalSuppressMessage(
        "AOT",
        "IL3050:Calling members annotated with 'RequiresDynamicCodeAttribute' can break functionality when AOT compiling.",
        Justification = """
                        AOT safety is achieved by annotating types that require dynamic code with [YamlObject]. These have source generated formatters.
                        VYaml's suppressions are messages along the lines of:
                        
                        Using member 'VYaml.Annotations.VYamlAttributeBase.FormatterType.get' which has 'RequiresDynamicCodeAttribute' can break functionality when AOT compiling.
                        """)]
    public static FormattingConfiguration Read(Stream stream)
    {
        // Blocks synchronously on the asynchronous deserializer; AsTask converts the ValueTask so
        // it can be waited on, and reading starts at the stream's current position.
        var raw = YamlSerializer.DeserializeAsync<FormattingConfigurationModel>(stream).AsTask().GetAwaiter().GetResult();

        // Same null fallback as the string overload, so both entry points produce identical
        // results for the same YAML.
        return raw == null
            ? new FormattingConfiguration()
            : ApplyDefaults(raw);
    }

    /// <inheritdoc />
    [UnconditionalSuppressMessage(
        "AOT",
        "IL3050:Calling members annotated with 'RequiresDynamicCodeAttribute' can break functionality when AOT compiling.",
        Justification = """
                        AOT safety is achieved by annotating types that require dynamic code with [YamlObject]. These have source generated formatters.
                        VYaml's suppressions are messages along the lines of:
                        
                        Using member 'VYaml.Annotations.VYamlAttributeBase.FormatterType.get' which has 'RequiresDynamicCodeAttribute' can break functionality when AOT compiling.
                        """)]
    public override string? ToString() => YamlSerializer.SerializeToString(this);

    /// <summary>
    /// Starts from new() so every section missing from the model takes the record's own initializer
    /// value. For example, YAML setting only spacing indent yields default Defaults, Directives and
    /// Opcodes, plus a Spacing whose other fields are defaults.
    /// </summary>
    private static FormattingConfiguration ApplyDefaults(FormattingConfigurationModel model)
    {
        var empty = new FormattingConfiguration();

        // Directives is taken whole when present, with no per-field merge, unlike Defaults,
        // Opcodes and Spacing.
        return empty with
        {
            IncludeLocation = model.IncludeLocation,
            Defaults = model.Defaults != null ? ApplyDefaults(model.Defaults, empty.Defaults) : empty.Defaults,
            Directives = model.Directives ?? empty.Directives,
            Opcodes = model.Opcodes != null ? ApplyDefaults(model.Opcodes, empty.Opcodes) : empty.Opcodes,
            Spacing = model.Spacing != null ? ApplyDefaults(model.Spacing) : empty.Spacing
        };
    }

    /// <summary>
    /// Only Numbers is filled in from the defaults; every other member of raw is kept exactly as
    /// deserialized.
    /// </summary>
    private static DefaultConfiguration ApplyDefaults(DefaultConfiguration raw, DefaultConfiguration defaults) =>
        raw with
        {
            Numbers = raw.Numbers ?? defaults.Numbers
        };

    /// <summary>
    /// Fills only the three sub-sections that are null. The merge is one level deep: a present
    /// Registers section keeps its own deserialized fields without further defaulting.
    /// </summary>
    private static OpcodeConfiguration ApplyDefaults(OpcodeConfiguration raw, OpcodeConfiguration defaults) =>
        raw with
        {
            Bits = raw.Bits ?? defaults.Bits,
            Conditions = raw.Conditions ?? defaults.Conditions,
            Registers = raw.Registers ?? defaults.Registers
        };

    /// <summary>
    /// The spacing model has individually optional values, so each absent one is taken from a fresh
    /// SpacingConfiguration. A new object is built rather than a with-expression because the model
    /// and result are different types.
    /// </summary>
    private static SpacingConfiguration ApplyDefaults(SpacingConfigurationModel model)
    {
        var defaults = new SpacingConfiguration();

        return new SpacingConfiguration
        {
            Indent = model.Indent ?? defaults.Indent,
            BeforeCommas = model.BeforeCommas ?? defaults.BeforeCommas,
            AfterCommas = model.AfterCommas ?? defaults.AfterCommas,
            AfterUnaryOperators = model.AfterUnaryOperators ?? defaults.AfterUnaryOperators,
            AroundBinaryOperators = model.AroundBinaryOperators ?? defaults.AroundBinaryOperators,
            InsideParentheses = model.InsideParentheses ?? defaults.InsideParentheses
        };
    }
}
