/*
 * Puts each label on a new assembly line. Non-local labels get a blank line first unless the
 * layout is still empty.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class LabelListener : LayoutListener<Label>
{
    protected override void ListenToNode(Context context, Label label)
    {
        if (!label.IsLocal && context.PreviousLine != null)
        {
            context.Layout.AddEmptyLine();
        }

        context.Layout.AddAssemblyLine().Label = label.Name;
    }
}
