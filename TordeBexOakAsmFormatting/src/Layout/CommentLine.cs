/*
 * A line holding only a comment, written as a semicolon followed directly by the stored text with
 * no space added.
 */
namespace TordeBex.OakAsm.Formatting.Layout;

public sealed class CommentLine : Line
{
    public string Comment { get; }

    internal CommentLine(Layout layout, string comment) : base(layout)
    {
        Comment = comment;
    }

    internal override void Write(TextWriter writer)
    {
        writer.Write(";");
        writer.Write(Comment);
    }
}
