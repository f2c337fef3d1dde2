/*
 * Root node of a parsed program. OakAsmNode.Source finds it by walking to the tree root and throws
 * when the root is any other node type.
 */
namespace TordeBex.OakAsm.Ast;

public sealed class Source : OakAsmNode
{
    private Source()
        : base(NodeType.Source)
    {
    }

    public Source(params OakAsmNode[] children)
        : base(NodeType.Source, children)
    {
    }

    public Source(IEnumerable<OakAsmNode> children)
        : base(NodeType.Source, children)
    {
    }
}
