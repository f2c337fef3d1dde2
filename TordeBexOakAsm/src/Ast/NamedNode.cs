/*
 * Base class for syntax nodes identified by a settable Name. Each constructor forwards the type
 * and any children to OakAsmNode.
 */
namespace TordeBex.OakAsm.Ast;

public abstract class NamedNode : OakAsmNode
{
    private protected NamedNode(NodeType type)
        : base(type)
    {
        // This constructor leaves Name as null behind a null-forgiving placeholder, so Name must
        // be assigned before use.
        Name = null!;
    }

    private protected NamedNode(NodeType type, string name)
        : base(type)
    {
        Name = name;
    }

    private protected NamedNode(NodeType type, string name, params OakAsmNode[] children)
        : base(type, children)
    {
        Name = name;
    }

    private protected NamedNode(NodeType type, string name, IEnumerable<OakAsmNode> children)
        : base(type, children)
    {
        Name = name;
    }

    public string Name { get; set; }
}
