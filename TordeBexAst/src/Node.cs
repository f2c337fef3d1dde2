using System.Diagnostics.CodeAnalysis;
using TordeBex.Ast.Position;

namespace TordeBex.Ast;

/// <summary>
/// Base of a syntax tree node: one parent, ordered children, a source position and the errors found
/// in it.
/// </summary>
/// <typeparam name="TNode">The base node type of the tree.</typeparam>
public abstract class Node<TNode>
    where TNode : Node<TNode>
{
    private List<Message>? errors;

    protected Node()
    {
        Children = new NodeCollection<TNode>((TNode)this);
    }

    protected Node(IEnumerable<TNode> children)
        : this()
    {
        Children.Move(children);
    }

    public TNode? Parent { get; internal set; }

    public NodeCollection<TNode> Children { get; }

    public bool HasChildren => Children.Count > 0;

    public SourcePosition? SourcePosition { get; set; }

    /// <summary>
    /// The errors added to this node, in the order they were added.
    /// </summary>
    public IReadOnlyList<Message> Errors => errors ?? (IReadOnlyList<Message>)[];

    public TNode Root
    {
        get
        {
            var node = (TNode)this;
            while (node.Parent is not null)
            {
                node = node.Parent;
            }

            return node;
        }
    }

    /// <summary>
    /// Every node below this one in document order (a node before its children).
    /// </summary>
    public IEnumerable<TNode> Descendents
    {
        get
        {
            foreach (var child in Children)
            {
                yield return child;
                foreach (var descendent in child.Descendents)
                {
                    yield return descendent;
                }
            }
        }
    }

    /// <summary>
    /// The position among the parent's children, or -1 without a parent.
    /// </summary>
    public int IndexInParent => Parent?.Children.IndexOf((TNode)this) ?? -1;

    public bool IsFirstChild => IndexInParent == 0;

    public TNode? NextSibling
    {
        get
        {
            if (Parent is null)
            {
                return null;
            }

            var index = IndexInParent + 1;
            return index < Parent.Children.Count ? Parent.Children[index] : null;
        }
    }

    public bool Is<T>([NotNullWhen(true)] out T? node)
        where T : TNode
    {
        if (this is T typed)
        {
            node = typed;
            return true;
        }

        node = default;
        return false;
    }

    /// <summary>
    /// Puts the replacement in this node's place under its parent; this node is left detached.
    /// </summary>
    public void ReplaceWith(TNode replacement)
    {
        var parent = Parent ?? throw new InvalidOperationException("Node has no parent.");
        parent.Children.Replace(IndexInParent, replacement);
    }

    public void AddError(string? message)
    {
        AddMessage(Message.Error(message ?? string.Empty));
    }

    internal void AddMessage(Message message)
    {
        (errors ??= []).Add(message);
    }
}
