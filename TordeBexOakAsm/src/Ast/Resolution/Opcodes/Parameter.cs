using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Parsing;
using System.Globalization;

namespace TordeBex.OakAsm.Ast.Resolution.Opcodes;

/// <summary>
/// Represents a parameter in a template.
/// </summary>
public sealed record Parameter
{
    /// <summary>
    /// Creates a new <see cref="Parameter"/>.
    /// </summary>
    /// <param name="type">The <see cref="ParameterType"/> that this <see cref="Parameter"/> represents.</param>
    /// <param name="name">The name of the parameter. May be <see langword="null"/> iff Name is not <see langword="null"/>.</param>
    /// <param name="templateOffset">The offset in the template prior to indicator prefix that this parameter exists at. May only be <see langword="null"/> if Name is not <see langword="null"/>.</param>
    /// <param name="constant">The value of a constant byte.</param>
    /// <param name="endian">The endian of the value (if 16-bits).</param>
    internal Parameter(ParameterType type, string? name, int? templateOffset, byte? constant, Endian? endian)
    {
        // Only the fields a given parameter type reads need a value; the match and print switches
        // use Name for registers and conditions, and Constant for bits and constant bytes.
        Type = type;
        // Name is compared case-insensitively in IsMatch, so a template name "HL" matches source
        // "hl".
        Name = name;
        TemplateOffset = templateOffset;
        // For a Bit parameter the constant is the bit number that the operand must equal; for a
        // ConstantByte parameter it is the exact byte value.
        Constant = constant;
        // Only meaningful for two-byte types such as Word and ValueAt; the switches here never
        // read it.
        Endian = endian;
    }

    /// <summary>
    /// The <see cref="Opcodes.ParameterType"/> that this <see cref="Parameter"/> represents, optionally with a name.
    /// </summary>
    public ParameterType Type { get; }

    /// <summary>
    /// The name of the parameter. May be <see langword="null"/> iff Name is not <see langword="null"/>.
    /// </summary>
    public string? Name { get; }

    /// <summary>
    /// The offset in the template prior to indicator prefix that this parameter exists at. May only be <see langword="null"/> if Name is not <see langword="null"/>.
    /// </summary>
    public int? TemplateOffset { get; }

    /// <summary>
    /// The value of a constant byte.
    /// </summary>
    public byte? Constant { get; }

    /// <summary>
    /// The endian of the value (if 16-bits).
    /// </summary>
    public Endian? Endian { get; }

    /// <summary>
    /// Does the parameter require writes to it?
    /// </summary>
    public bool RequiresWrite => Length > 0;

    /// <summary>
    /// The number of bytes in the parameter.
    /// </summary>
    public int Length => Type switch
    {
        ParameterType.Bit => 0,
        ParameterType.Byte => 1,
        ParameterType.Condition => 0,
        ParameterType.ConstantByte => 0,
        ParameterType.Offset => 1,
        ParameterType.Port => 1,
        ParameterType.PortInRegister => 0,
        ParameterType.Register => 0,
        ParameterType.ValueAt => 2,
        ParameterType.ValueAtRegister => 0,
        ParameterType.ValueAtRegisterWithOffset => 1,
        ParameterType.Word => 2,
        _ => throw new NotSupportedException($"The {nameof(ParameterType)} {Type} is not supported.")
    };

    /// <summary>
    /// Does a node match this <see cref="Parameter"/>.
    /// </summary>
    /// <param name="node">The node to match.</param>
    /// <returns><see langword="true"/> if the node matches this <see cref="Parameter"/>; otherwise <see langword="false"/>.</returns>
    public bool IsMatch(OakAsmNode node) =>
        Type switch
        {
            ParameterType.Bit => node is NumberLiteral { Value: var value } && value == Constant || node is BitLiteral { Value: var bitValue } && bitValue == Constant,
            ParameterType.Byte => node is Identifier or NumberLiteral or ByteLiteral or ByteReference,
            ParameterType.Condition => node is Identifier { Name: var name } && string.Equals(Name, name, StringComparison.OrdinalIgnoreCase) || node is Condition { Name: var conditionName } && string.Equals(Name, conditionName, StringComparison.OrdinalIgnoreCase),
            ParameterType.ConstantByte => node is NumberLiteral { Value: var value} && value == Constant || node is ByteLiteral { Value: var byteValue } && byteValue == Constant,
            ParameterType.Offset => node is Identifier or NumberLiteral or OffsetLiteral or OffsetReference,
            ParameterType.Port => node is Port || node is ValueAt { Children.First: Identifier or NumberLiteral or ByteLiteral or ByteReference },
            ParameterType.PortInRegister => node is Port { Children.First: Register register } && string.Equals(Name, register.Name, StringComparison.OrdinalIgnoreCase) || node is ValueAt valueAt && (valueAt.Children.First is Identifier { Name: var identifier } && string.Equals(Name, identifier, StringComparison.OrdinalIgnoreCase) || valueAt.Children.First is Register valueAtRegister && string.Equals(Name, valueAtRegister.Name, StringComparison.OrdinalIgnoreCase)),
            ParameterType.Register => node is Identifier { Name: var identifier } && string.Equals(Name, identifier, StringComparison.OrdinalIgnoreCase) || node is Register register && string.Equals(Name, register.Name, StringComparison.OrdinalIgnoreCase),
            ParameterType.ValueAt => node is ValueAt { Children.First: Identifier or NumberLiteral or WordLiteral or WordReference },
            ParameterType.ValueAtRegister => node is ValueAt { Children.First: Identifier { Name: var identifier } } && string.Equals(Name, identifier, StringComparison.OrdinalIgnoreCase) || node is ValueAt { Children.First: Register register } && string.Equals(Name, register.Name, StringComparison.OrdinalIgnoreCase),
            ParameterType.ValueAtRegisterWithOffset => node is ValueAt { Children.First: Identifier { Name: var identifier } } valueAt && string.Equals(Name, identifier, StringComparison.OrdinalIgnoreCase) && (valueAt.Children.Count == 1 || (valueAt.Children[1] is NumberLiteral or OffsetLiteral)) || node is ValueAt { Children.First: Register register } indexedValueAt && string.Equals(Name, register.Name, StringComparison.OrdinalIgnoreCase) && (indexedValueAt.Children.Count == 1 || indexedValueAt.Children[1] is NumberLiteral or OffsetLiteral),
            ParameterType.Word => node is Identifier or NumberLiteral or WordLiteral or WordReference,
            _ => throw new NotSupportedException($"The {nameof(ParameterType)} {Type} is not supported.")
        };

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    public override string ToString() =>
        Type switch
        {
            ParameterType.Bit => Constant?.ToString(NumberFormatInfo.InvariantInfo)!,
            ParameterType.Byte => "NN",
            ParameterType.Condition => Name!,
            ParameterType.ConstantByte => Constant!.Value.ToString("X2", NumberFormatInfo.InvariantInfo),
            ParameterType.Offset => "NN",
            ParameterType.Port => "(NN)",
            ParameterType.PortInRegister => $"({Name})",
            ParameterType.Register => Name!,
            ParameterType.ValueAt => "(NNNN)",
            ParameterType.ValueAtRegister => $"({Name})",
            ParameterType.ValueAtRegisterWithOffset => $"({Name}+NN)",
            ParameterType.Word => "NNNN",
            _ => throw new NotSupportedException($"The {nameof(ParameterType)} {Type} is not supported.")
        };
}
