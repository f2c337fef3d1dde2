using System.Collections.Concurrent;

namespace TordeBex.Ast.Listening;

/// <summary>
/// Walks a tree and hands each node to the listener registered for its most specific type; nodes
/// with none are only walked through.
/// </summary>
public sealed class CompositeListener<TContext, TNode>
    where TNode : Node<TNode>
{
    /// <summary>
    /// Keyed by the exact node type each listener declares; Listen finds a node's listener by
    /// walking up its base types.
    /// </summary>
    private readonly IReadOnlyDictionary<Type, Listener<TContext, TNode>> listeners;
    /// <summary>
    /// Caches each runtime type's listener, null included, so a type without one is searched only
    /// once.
    /// </summary>
    private readonly ConcurrentDictionary<Type, Listener<TContext, TNode>?> listenerByNodeType = new();

    private CompositeListener(IReadOnlyDictionary<Type, Listener<TContext, TNode>> listeners)
    {
        this.listeners = listeners;
    }

    public static Builder Build() => new();

    public void Listen(TContext context, TNode node)
    {
        var listener = listenerByNodeType.GetOrAdd(node.GetType(), FindListener);
        listener?.Before(context, node);
        listener?.Listen(context, node);
        // Children are enumerated live, so a listener must not add or remove children of a node
        // being walked, or the list enumerator throws.
        foreach (var child in node.Children)
        {
            Listen(context, child);
        }

        listener?.After(context, node);
    }

    private Listener<TContext, TNode>? FindListener(Type nodeType)
    {
        // Starts at the runtime type, so the most derived registered type wins and a listener for
        // a base type also hears its subclasses.
        for (var type = nodeType; type is not null; type = type.BaseType)
        {
            if (listeners.TryGetValue(type, out var listener))
            {
                return listener;
            }
        }

        return null;
    }

    public sealed class Builder
    {
        private readonly Dictionary<Type, Listener<TContext, TNode>> listeners = [];

        internal Builder()
        {
        }

        public Builder With(Listener<TContext, TNode> listener)
        {
            // Dictionary.Add throws on a second listener for the same node type.
            listeners.Add(listener.NodeType, listener);
            return this;
        }

        public CompositeListener<TContext, TNode> ToListener() => new(listeners);
    }
}
