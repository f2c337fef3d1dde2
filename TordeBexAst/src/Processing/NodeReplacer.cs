namespace TordeBex.Ast.Processing;

/// <summary>
/// A pass that may replace each node of type <typeparamref name="TSpecific"/>; null leaves the
/// node in place.
/// </summary>
public abstract class NodeReplacer<TContext, TNode, TSpecific> : PipelineStage<TContext, TNode>
    where TNode : Node<TNode>
    where TSpecific : TNode
{
    protected abstract TNode? Replace(TContext context, TSpecific node);

    internal override TNode Run(TContext context, TNode root)
    {
        Walk(root, node =>
        {
            if (node is not TSpecific specific || Replace(context, specific) is not { } replacement || replacement == node)
            {
                return node;
            }

            node.ReplaceWith(replacement);
            return replacement;
        });
        return root;
    }
}
