/*
 * Opens a new output memory region at each ORG directive's location.
 */
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class OrgListener : IOListener<Org>
{
    protected override void ListenToNode(Context context, Org org)
    {
        context.SetLocation(org.Location);
    }
}
