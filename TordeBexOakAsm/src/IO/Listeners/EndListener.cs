/*
 * Copies the END directive's entry point into the output context. A later END overwrites an
 * earlier one.
 */
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class EndListener : IOListener<End>
{
    protected override void ListenToNode(Context context, End end)
    {
        context.EntryPoint = end.EntryPoint;
    }
}
