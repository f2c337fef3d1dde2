using TordeBex.Ast;
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Ast.Literals;

/// <summary>
/// Represents a numeric word value in source code.
/// </summary>
public sealed class WordLiteral : NumericLiteral<ushort>, IIncreasesLocation
{
    /// <summary>
    /// Creates a new <see cref="WordLiteral"/>.
    /// </summary>
    /// <param name="value">The value in the range <see cref="ushort.MinValue"/> to <see cref="ushort.MaxValue"/>.</param>
    internal WordLiteral(ushort value) : base(NodeType.WordLiteral, value)
    {
    }

    /// <summary>
    /// A word takes two bytes inside DEFW or DEFB, and none as an operand, where the parameter
    /// length counts it instead.
    /// </summary>
    ushort IIncreasesLocation.Length => (ushort)(Parent is DefW or DefB ? 2 : 0);
}
