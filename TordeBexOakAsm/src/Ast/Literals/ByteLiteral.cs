using TordeBex.Ast;
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Ast.Literals;

/// <summary>
/// Represents a numeric byte value in source code.
/// </summary>
public sealed class ByteLiteral : NumericLiteral<byte>, IIncreasesLocation
{
    /// <summary>
    /// Creates a new <see cref="ByteLiteral"/>.
    /// </summary>
    /// <param name="value">The value in the range <see cref="byte.MinValue"/> to <see cref="byte.MaxValue"/>.</param>
    internal ByteLiteral(byte value) : base(NodeType.ByteLiteral, value)
    {
    }

    /// <inheritdoc />
    ushort IIncreasesLocation.Length => (ushort)(Parent is DefB ? 1 : 0);
}
