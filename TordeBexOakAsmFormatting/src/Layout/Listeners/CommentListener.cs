using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class CommentListener : LayoutListener<Comment>
{
    protected override void ListenToNode(Context context, Comment comment)
    {
        // A comment straight after an assembly line with no comment yet becomes its trailing comment.
        if (context.PreviousLine is AssemblyLine { Comment: null } assemblyLine)
        {
            assemblyLine.Comment = comment.Text;
            return;
        }

        // A blank line separates a comment block from preceding code, but consecutive comment
        // lines stay together.
        if (context.PreviousLine is not null and not CommentLine)
        {
            context.Layout.AddEmptyLine();
        }

        context.Layout.AddCommentLine(comment.Text);
    }
}
