namespace TordeBex.Ast.Processing;

/// <summary>
/// A pass over a tree that a <see cref="Pipeline{TContext,TNode}"/> runs.
/// </summary>
public abstract class PipelineStage<TContext, TNode>
    where TNode : Node<TNode>
{
    private protected PipelineStage()
    {
    }

    /// <summary>
    /// Runs the pass over the tree under <paramref name="root"/> and returns the root.
    /// </summary>
    internal abstract TNode Run(TContext context, TNode root);

    /// <summary>
    /// Visits the node, then its children in order. The children are copied first, so a visit
    /// may replace or move nodes; <paramref name="visit"/> returns the node whose children to
    /// walk next, or null to skip them.
    /// </summary>
    private protected static void Walk(TNode node, Func<TNode, TNode?> visit)
    {
        if (visit(node) is not { } visited)
        {
            return;
        }

        foreach (var child in visited.Children.ToList())
        {
            Walk(child, visit);
        }
    }
}
