namespace TordeBex.Ast.Processing;

/// <summary>
/// A pass that adds the messages it finds to each node of type <typeparamref name="TSpecific"/>.
/// </summary>
public abstract class NodeValidator<TContext, TNode, TSpecific> : PipelineStage<TContext, TNode>
    where TNode : Node<TNode>
    where TSpecific : TNode
{
    protected abstract IEnumerable<Message> Validate(TContext context, TSpecific node);

    internal override TNode Run(TContext context, TNode root)
    {
        Walk(root, node =>
        {
            if (node is TSpecific specific)
            {
                foreach (var message in Validate(context, specific))
                {
                    node.AddMessage(message);
                }
            }

            return node;
        });
        return root;
    }
}
