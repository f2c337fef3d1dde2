/*
 * A node that wraps the operand of a port access. Beyond its NodeType.Port tag, it only offers
 * constructors taking zero, one or many children.
 */
namespace TordeBex.OakAsm.Ast;

public sealed class Port : OakAsmNode
{
    private Port()
        : base(NodeType.Port)
    {
    }

    internal Port(OakAsmNode child)
        : base(NodeType.Port, child)
    {
    }

    internal Port(IEnumerable<OakAsmNode> children)
        : base(NodeType.Port, children)
    {
    }

    internal Port(params OakAsmNode[] children)
        : base(NodeType.Port, children)
    {
    }
}
