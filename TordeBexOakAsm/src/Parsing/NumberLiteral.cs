using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Parsing;

/// <summary>
/// A parsed number of any size; resolution range-checks it into a typed literal.
/// </summary>
public sealed class NumberLiteral : OakAsmNode
{
    public NumberLiteral(int value)
        : base(NodeType.ParsingOnly)
    {
        Value = value;
    }

    public int Value { get; }
}
