namespace TordeBex.Ast.Processing;

/// <summary>
/// A pass called once with the root of the tree.
/// </summary>
public abstract class Processor<TContext, TNode> : PipelineStage<TContext, TNode>
    where TNode : Node<TNode>
{
    public abstract TNode Process(TContext context, TNode node);

    internal override TNode Run(TContext context, TNode root) => Process(context, root);
}
