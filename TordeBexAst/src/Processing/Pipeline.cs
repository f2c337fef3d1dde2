namespace TordeBex.Ast.Processing;

/// <summary>
/// Runs its stages one after another over a tree.
/// </summary>
public sealed class Pipeline<TContext, TNode>
    where TNode : Node<TNode>
{
    private readonly IReadOnlyList<PipelineStage<TContext, TNode>> stages;

    private Pipeline(IReadOnlyList<PipelineStage<TContext, TNode>> stages)
    {
        this.stages = stages;
    }

    public static Pipeline<TContext, TNode> Build(Action<Builder> build)
    {
        var builder = new Builder();
        build(builder);
        // The builder's list becomes the stage list as it is.
        return new Pipeline<TContext, TNode>(builder.Stages);
    }

    public TNode Run(TContext context, TNode node)
    {
        foreach (var stage in stages)
        {
            // Each stage gets the node the one before returned, so a Processor may swap the root.
            node = stage.Run(context, node);
        }

        return node;
    }

    public sealed class Builder
    {
        internal List<PipelineStage<TContext, TNode>> Stages { get; } = [];

        public Builder AddStage<TStage>()
            where TStage : PipelineStage<TContext, TNode>, new()
        {
            // Each pipeline gets its own new stage instance.
            Stages.Add(new TStage());
            return this;
        }
    }
}
