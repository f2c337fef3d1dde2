/*
 * Base type of the assembler's syntax tree. Every node gets a fixed NodeType tag when it is
 * constructed, so callers can test a node's kind by comparing tags and cast without a runtime type
 * check.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using TordeBex.Ast;
using TordeBex.Ast.Processing;

namespace TordeBex.OakAsm.Ast;

public abstract class OakAsmNode : Node<OakAsmNode>
{
    private protected OakAsmNode(NodeType type)
    {
        Type = type;
    }

    private protected OakAsmNode(NodeType type, params OakAsmNode[] children)
        : base(children)
    {
        Type = type;
    }

    private protected OakAsmNode(NodeType type, IEnumerable<OakAsmNode> children)
        : base(children)
    {
        Type = type;
    }

    public NodeType Type { get; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TNode UnsafeAs<TNode>() where TNode : OakAsmNode => Unsafe.As<TNode>(this);

    /// <summary>
    /// Only the Type tag is compared before the node is reinterpreted. A correct result therefore
    /// depends on the tag passed in matching the class TNode.
    /// </summary>
    public bool Is<TNode>(NodeType type, [NotNullWhen(true)] out TNode? node)
        where TNode : OakAsmNode
    {
        if (Type == type)
        {
            node = Unsafe.As<TNode>(this);
            return true;
        }

        node = default;
        return false;
    }

    /// <summary>
    /// Walks up to the tree root. Throws when that root is not a Source, for example when the node
    /// has been detached from the tree.
    /// </summary>
    public Source Source => Root as Source ?? throw new InvalidOperationException("Node does not belong to a Source.");
}
