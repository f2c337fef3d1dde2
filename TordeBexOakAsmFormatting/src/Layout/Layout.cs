/*
 * Holds the ordered output lines together with the configuration and full-source flag that the
 * lines read while writing. Listeners add lines through the Add methods. LayoutBuilder then calls
 * CalculateWidths so trailing comments can be aligned, and Write emits each line behind an
 * optional address column.
 */
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout;

public sealed class Layout
{
    private readonly List<Line> lines = [];

    internal Layout(FormattingConfiguration configuration, bool isFullSource)
    {
        Configuration = configuration;
        IsFullSource = isFullSource;
    }

    public FormattingConfiguration Configuration { get; }

    public bool IsFullSource { get; }

    public IReadOnlyList<Line> Lines => lines;

    internal int MaxAssemblyWidth { get; private set; }

    internal AssemblyLine AddAssemblyLine() => AddLine(new AssemblyLine(this));

    internal CommentLine AddCommentLine(string comment) => AddLine(new CommentLine(this, comment));

    internal EmptyLine AddEmptyLine() => AddLine(new EmptyLine(this));

    /// <summary>
    /// Must run after every line is added and before Write, because AssemblyLine pads its comment
    /// to this width. Only assembly text counts toward the width; labels do not.
    /// </summary>
    internal void CalculateWidths()
    {
        MaxAssemblyWidth = 0;

        foreach (var assemblyLine in Lines.OfType<AssemblyLine>())
        {
            MaxAssemblyWidth = Math.Max(MaxAssemblyWidth, assemblyLine.Assembly.Length);
        }
    }

    internal void Write(TextWriter writer)
    {
        var first = true;

        foreach (var line in lines)
        {
            // This avoid an empty line at the start of a full source.
            if (first)
            {
                first = false;
            }
            else
            {
                writer.WriteLine();
            }

            WriteLocation(writer, line);

            line.Write(writer);
        }

        // A full source ends with a final newline, and a fragment does not.
        if (IsFullSource)
        {
            writer.WriteLine();
        }
    }

    private void WriteLocation(TextWriter writer, Line line)
    {
        if (!Configuration.IncludeLocation)
        {
            return;
        }

        // A line with no location gets eight spaces, the same width as the "0x" prefix with four
        // hex digits, colon and space, so the text columns stay aligned.
        writer.Write(line.Location is null ? "        " : $"0x{line.Location.Value.Address:X4}: ");
    }

    private TLine AddLine<TLine>(TLine line)
        where TLine : Line
    {
        lines.Add(line);
        return line;
    }
}
