namespace TordeBex.Ast.Processing;

/// <summary>
/// A pass called for every node of type <typeparamref name="TSpecific"/> in document order; it
/// returns the node whose children are walked next.
/// </summary>
public abstract class NodeProcessor<TContext, TNode, TSpecific> : PipelineStage<TContext, TNode>
    where TNode : Node<TNode>
    where TSpecific : TNode
{
    protected abstract TNode Process(TContext context, TSpecific node);

    internal override TNode Run(TContext context, TNode root)
    {
        Walk(root, node => node is TSpecific specific ? Process(context, specific) : node);
        return root;
    }
}
