/*
 * Writes an offset literal as a single byte. The cast keeps the low eight bits, so -2 becomes
 * 0xFE.
 */
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class OffsetLiteralListener : IOListener<OffsetLiteral>
{
    protected override void ListenToNode(Context context, OffsetLiteral offsetLiteral)
    {
        context.CurrentRegion.Write((byte)offsetLiteral.Value);
    }
}
