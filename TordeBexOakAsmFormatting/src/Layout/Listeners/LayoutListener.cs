/*
 * Defines the base type for layout listeners and the single composite listener that LayoutBuilder
 * sends every node to.
 */
using TordeBex.Ast.Listening;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal abstract class LayoutListener<TNode> : Listener<Context, OakAsmNode, TNode>
    where TNode : OakAsmNode
{
}

internal static class LayoutListener
{
    /// <summary>
    /// Combines one listener per node type. NumericLiteralListener is registered twice, once for
    /// byte values and once for ushort values, so both literal widths are handled.
    /// </summary>
    internal static CompositeListener<Context, OakAsmNode> Instance { get; } =
        CompositeListener<Context, OakAsmNode>.Build()
            .With(new CommentListener())
            .With(new DirectiveListener())
            .With(new EquListener())
            .With(new LabelListener())
            .With(new BitLiteralListener())
            .With(new ConditionListener())
            .With(new NumericLiteralListener<byte>())
            .With(new NumericLiteralListener<ushort>())
            .With(new OffsetLiteralListener())
            .With(new OpcodeListener())
            .With(new PortListener())
            .With(new ReferenceListener())
            .With(new RegisterListener())
            .With(new StringLiteralListener())
            .With(new ValueAtListener())
            .ToListener();
}
