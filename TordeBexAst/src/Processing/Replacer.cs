namespace TordeBex.Ast.Processing;

/// <summary>
/// A pass that may replace any node below the root; returning the node leaves it in place.
/// </summary>
public abstract class Replacer<TContext, TNode> : PipelineStage<TContext, TNode>
    where TNode : Node<TNode>
{
    protected abstract TNode Replace(TContext context, TNode node);

    public virtual bool ShouldProcessDescendents(TContext context, TNode node) => true;

    internal override TNode Run(TContext context, TNode root)
    {
        Walk(root, node =>
        {
            if (node != root)
            {
                var replacement = Replace(context, node);
                if (replacement != node)
                {
                    node.ReplaceWith(replacement);
                    node = replacement;
                }
            }

            return ShouldProcessDescendents(context, node) ? node : null;
        });
        return root;
    }
}
