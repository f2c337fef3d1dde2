/*
 * A syntax tree node that carries a comment's text. The private constructor leaves Text unset, so
 * Text must be assigned before it is read.
 */
namespace TordeBex.OakAsm.Ast;

public sealed class Comment : OakAsmNode
{
    private Comment()
        : base(NodeType.Comment)
    {
        Text = null!;
    }

    public Comment(string text)
        : base(NodeType.Comment)
    {
        Text = text;
    }

    public string Text { get; set; }
}
