using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Assembly;

/// <summary>
/// Represents a value that can be used in assembled data.
/// </summary>
public readonly struct DataValue
{
    /// <summary>
    /// Exactly one of the three fields is set by each constructor; a default DataValue has none
    /// set.
    /// </summary>
    private readonly string? stringValue;
    private readonly byte? byteValue;
    private readonly ushort? wordValue;

    private DataValue(string stringValue)
    {
        this.stringValue = stringValue;
    }

    private DataValue(byte byteValue)
    {
        this.byteValue = byteValue;
    }

    private DataValue(ushort wordValue)
    {
        this.wordValue = wordValue;
    }

    /// <summary>
    /// Converts a <c>string</c> to a <see cref="DataValue"/>.
    /// </summary>
    /// <param name="stringValue">The <c>string</c> value.</param>
    public static implicit operator DataValue(string stringValue) => new(stringValue);

    /// <summary>
    /// Converts a <c>byte</c> to a <see cref="DataValue"/>.
    /// </summary>
    /// <param name="byteValue">The <c>byte</c> value.</param>
    public static implicit operator DataValue(byte byteValue) => new(byteValue);

    /// <summary>
    /// Converts a <c>ushort</c> to a <see cref="DataValue"/>.
    /// </summary>
    /// <param name="wordValue">The <c>ushort</c> value.</param>
    public static implicit operator DataValue(ushort wordValue) => new(wordValue);

    /// <summary>
    /// The check order is string, then word, then byte. A default instance falls through to the
    /// byte branch and throws, because byteValue has no value.
    /// </summary>
    internal OakAsmNode ToNode() => stringValue is not null ? new StringLiteral(stringValue) : wordValue.HasValue ? new WordLiteral(wordValue.Value) : new ByteLiteral(byteValue!.Value);
}
