/*
 * Builds a Layout by passing each node to the composite listener, which adds lines through a
 * shared Context. It then computes the widths used to align comments.
 */
using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Formatting.Configuration;
using TordeBex.OakAsm.Formatting.Layout.Listeners;

namespace TordeBex.OakAsm.Formatting.Layout;

internal static class LayoutBuilder
{
    /// <summary>
    /// Only a Source node counts as a full source. An empty Source returns an empty layout at once,
    /// and Write turns that into a single newline.
    /// </summary>
    public static Layout Build(FormattingConfiguration configuration, OakAsmNode node)
    {
        var full = node is Source;

        // Need to catch empty sources.
        if (full && node.Children.Count == 0)
        {
            return new Layout(configuration, full);
        }

        return Build(configuration, [node], full);
    }

    [SuppressMessage("Design", "MRCS03:Do not pass optional arguments", Justification = "It's what it's there for.")]
    public static Layout Build(FormattingConfiguration configuration, IEnumerable<OakAsmNode> nodes) => Build(configuration, nodes, full: true);

    private static Layout Build(FormattingConfiguration configuration, IEnumerable<OakAsmNode> nodes, bool full)
    {
        var context = new Context(configuration, full);

        foreach (var node in nodes)
        {
            LayoutListener.Instance.Listen(context, node);
        }

        context.Layout.CalculateWidths();

        return context.Layout;
    }
}
