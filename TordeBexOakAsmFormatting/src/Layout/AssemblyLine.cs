/*
 * One output line holding an optional label, the instruction text built up in Assembly, and an
 * optional trailing comment. Write lays these out as the label, then the text, then the comment
 * aligned to the widest assembly text in the layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace TordeBex.OakAsm.Formatting.Layout;

public sealed class AssemblyLine : Line
{
    public StringBuilder Assembly { get; } = new();

    public string? Label { get; internal set; }

    public string? Comment { get; internal set; }

    internal AssemblyLine(Layout layout) : base(layout)
    {
    }

    [SuppressMessage("Design", "MRCS03:Do not pass optional arguments", Justification = "Not needed here.")]
    internal override void Write(TextWriter writer)
    {
        if (Label != null)
        {
            writer.Write(Label);
            writer.Write(':');
        }

        if (Assembly.Length > 0)
        {
            // Without a label, the text is indented only in a full source. With a label, the text
            // follows the colon after one space.
            if (Label == null)
            {
                if (Layout.IsFullSource)
                {
                    writer.Write(Layout.Configuration.Spacing.Indent);
                }
            }
            else
            {
                writer.Write(' ');
            }

            writer.Write(Assembly);
        }

        if (Comment != null)
        {
            // Pads up to Layout.MaxAssemblyWidth so trailing comments line up. For example, if the
            // widest text is 10 and this text is 6, four spaces come before the indent and the
            // semicolon. This needs CalculateWidths to have run first.
            for (var i = Assembly.Length; i < Layout.MaxAssemblyWidth; i++)
            {
                writer.Write(' ');
            }

            writer.Write(Layout.Configuration.Spacing.Indent);
            writer.Write("; ");
            writer.Write(Comment);
        }
    }
}
