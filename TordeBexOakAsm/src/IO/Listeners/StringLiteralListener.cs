/*
 * Writes the whole string value into the current region, with no EQU or parameter checks.
 */
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class StringLiteralListener : IOListener<StringLiteral>
{
    protected override void ListenToNode(Context context, StringLiteral stringLiteral)
    {
        context.CurrentRegion.Write(stringLiteral.Value);
    }
}
