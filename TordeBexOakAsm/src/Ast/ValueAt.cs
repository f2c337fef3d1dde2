/*
 * A node that wraps a memory operand. MissingZeroOffsetResolver may append a zero OffsetLiteral
 * after a lone register child.
 */
namespace TordeBex.OakAsm.Ast;

public sealed class ValueAt : OakAsmNode
{
    private ValueAt()
        : base(NodeType.ValueAt)
    {
    }

    public ValueAt(OakAsmNode child)
        : base(NodeType.ValueAt, child)
    {
    }

    internal ValueAt(IEnumerable<OakAsmNode> children)
        : base(NodeType.ValueAt, children)
    {
    }

    internal ValueAt(params OakAsmNode[] children)
        : base(NodeType.ValueAt, children)
    {
    }
}
