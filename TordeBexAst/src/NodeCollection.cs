using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.Ast;

/// <summary>
/// The ordered children of a node; adding a node takes it from its previous parent.
/// </summary>
public sealed class NodeCollection<TNode> : IReadOnlyList<TNode>
    where TNode : Node<TNode>
{
    private readonly TNode owner;
    private readonly List<TNode> items = [];

    internal NodeCollection(TNode owner)
    {
        this.owner = owner;
    }

    public int Count => items.Count;

    public TNode this[int index] => items[index];

    public TNode First => items[0];

    public TNode? FirstOrNull => items.Count > 0 ? items[0] : null;

    /// <summary>
    /// The first child without a bounds check; only for callers that know there is one.
    /// </summary>
    public TNode UnsafeFirst
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => MemoryMarshal.GetReference(CollectionsMarshal.AsSpan(items));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TNode UnsafeGet(int index) => Unsafe.Add(ref MemoryMarshal.GetReference(CollectionsMarshal.AsSpan(items)), index);

    public int IndexOf(TNode node) => items.IndexOf(node);

    public void Add(TNode node)
    {
        Detach(node);
        node.Parent = owner;
        items.Add(node);
    }

    /// <summary>
    /// Adds all the nodes in order; the sequence is copied first, so it may be another node's
    /// children.
    /// </summary>
    public void Move(IEnumerable<TNode> nodes)
    {
        foreach (var node in nodes.ToList())
        {
            Add(node);
        }
    }

    public T SingleOfType<T>() where T : TNode => items.OfType<T>().Single();

    /// <summary>
    /// The first child when it is a <typeparamref name="T"/>, else null.
    /// </summary>
    public T? FirstIfTypeOrDefault<T>() where T : TNode => items.Count > 0 && items[0] is T first ? first : default;

    /// <summary>
    /// The last child that is a <typeparamref name="T"/>, else null.
    /// </summary>
    public T? LastOfTypeOrDefault<T>() where T : TNode => items.OfType<T>().LastOrDefault();

    /// <summary>
    /// The last child when it is a <typeparamref name="T"/>, else null.
    /// </summary>
    public T? LastIfTypeOrDefault<T>() where T : TNode => items.Count > 0 && items[^1] is T last ? last : default;

    internal void Replace(int index, TNode replacement)
    {
        Detach(replacement);
        items[index].Parent = null;
        items[index] = replacement;
        replacement.Parent = owner;
    }

    private static void Detach(TNode node)
    {
        if (node.Parent is { } parent)
        {
            parent.Children.items.Remove(node);
            node.Parent = null;
        }
    }

    public List<TNode>.Enumerator GetEnumerator() => items.GetEnumerator();

    IEnumerator<TNode> IEnumerable<TNode>.GetEnumerator() => items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}
