using System.Numerics;

namespace TordeBex.OakAsm.Ast.Literals;

/// <summary>
/// Represents a numeric literal in an opcode.
/// </summary>
/// <typeparam name="T">The underlying type of the number.</typeparam>
public abstract class NumericLiteral<T> : Literal<T> where T: IBinaryInteger<T>
{
    /// <summary>
    /// The IBinaryInteger constraint limits numeric literals to integer types such as byte, sbyte
    /// and ushort.
    /// </summary>
    private protected NumericLiteral(NodeType type, T value) : base(type, value)
    {
    }
}
