/*
 * Starts each directive on a new assembly line, with a blank line before it unless the layout is
 * empty, and writes its name in the directives' case or the default case.
 */
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class DirectiveListener : LayoutListener<Directive>
{
    protected override void ListenToNode(Context context, Directive directive)
    {
        if (context.PreviousLine != null)
        {
            context.Layout.AddEmptyLine();
        }

        context.Layout.AddAssemblyLine().Assembly.Append(directive, context.Configuration.Directives.Case ?? context.Configuration.Defaults.Case);
    }
}
