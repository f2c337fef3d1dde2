/*
 * A blank line: it writes nothing, so only the newline that Layout puts between lines shows.
 */
namespace TordeBex.OakAsm.Formatting.Layout;

public sealed class EmptyLine : Line
{
    internal EmptyLine(Layout layout) : base(layout)
    {
    }

    internal override void Write(TextWriter writer)
    {
        // No-op.
    }
}
