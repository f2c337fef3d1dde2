/*
 * Writes a byte literal into the current memory region. EQU values are skipped, as are literals
 * whose current parameter does not require a write.
 */
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class ByteLiteralListener : IOListener<ByteLiteral>
{
    protected override void ListenToNode(Context context, ByteLiteral byteLiteral)
    {
        if (byteLiteral.Parent is Equ)
        {
            return;
        }

        // A null parameter, as outside an opcode, still writes. Only an explicit false skips.
        if (context.CurrentParameter?.RequiresWrite == false)
        {
            return;
        }

        context.CurrentRegion.Write(byteLiteral.Value);
    }
}
