namespace TordeBex.Ast.Processing;

/// <summary>
/// A pass called for every node of the tree in document order, the root first.
/// </summary>
public abstract class OrderedProcessor<TContext, TNode> : PipelineStage<TContext, TNode>
    where TNode : Node<TNode>
{
    public abstract TNode Process(TContext context, TNode node);

    internal override TNode Run(TContext context, TNode root)
    {
        Walk(root, node => Process(context, node));
        return root;
    }
}
