using TordeBex.Ast;
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Ast.Literals;

/// <summary>
/// Represents a literal string in source code.
/// </summary>
public sealed class StringLiteral : Literal<string>, IIncreasesLocation
{
    /// <summary>
    /// Creates a new <see cref="StringLiteral"/>.
    /// </summary>
    /// <param name="value">The string value.</param>
    internal StringLiteral(string value) : base(NodeType.StringLiteral, value)
    {
    }

    /// <summary>
    /// Each character counts as one byte, so "HELLO" advances the location by 5; the ushort cast
    /// wraps lengths above 65535.
    /// </summary>
    ushort IIncreasesLocation.Length => (ushort)Value.Length;
}
