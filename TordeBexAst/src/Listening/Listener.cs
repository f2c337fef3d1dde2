namespace TordeBex.Ast.Listening;

/// <summary>
/// A listener of any node type, as a <see cref="CompositeListener{TContext,TNode}"/> holds it.
/// </summary>
public abstract class Listener<TContext, TNode>
    where TNode : Node<TNode>
{
    private protected Listener()
    {
    }

    internal abstract Type NodeType { get; }

    internal abstract void Before(TContext context, TNode node);

    internal abstract void Listen(TContext context, TNode node);

    internal abstract void After(TContext context, TNode node);
}

/// <summary>
/// Hears each node of type <typeparamref name="TSpecific"/>: before, then the node, then (after its
/// children) after. Every hook does nothing unless overridden.
/// </summary>
public abstract class Listener<TContext, TNode, TSpecific> : Listener<TContext, TNode>
    where TNode : Node<TNode>
    where TSpecific : TNode
{
    internal sealed override Type NodeType => typeof(TSpecific);

    protected virtual void BeforeListenToNode(TContext context, TSpecific node)
    {
    }

    protected virtual void ListenToNode(TContext context, TSpecific node)
    {
    }

    protected virtual void AfterListenToNode(TContext context, TSpecific node)
    {
    }

    internal sealed override void Before(TContext context, TNode node) => BeforeListenToNode(context, (TSpecific)node);

    internal sealed override void Listen(TContext context, TNode node) => ListenToNode(context, (TSpecific)node);

    internal sealed override void After(TContext context, TNode node) => AfterListenToNode(context, (TSpecific)node);
}
