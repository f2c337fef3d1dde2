namespace TordeBex.OakAsm.Ast.Literals;

/// <summary>
/// Represents the value of an offset in an opcode.
/// </summary>
public class OffsetLiteral : NumericLiteral<sbyte>
{
    /// <summary>
    /// Creates a new <see cref="OffsetLiteral"/>.
    /// </summary>
    /// <param name="value">The value of the offset.</param>
    internal OffsetLiteral(sbyte value) : base(NodeType.OffsetLiteral, value)
    {
    }
}
