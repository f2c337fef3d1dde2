/*
 * Writes the referenced label's EQU value or address as a 16-bit word. It uses the current
 * parameter's byte order, or the enum default outside an opcode.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class WordReferenceListener : IOListener<WordReference>
{
    protected override void ListenToNode(Context context, WordReference wordReference)
    {
        // Values inside ORG, END and EQU are left to those directives and are never written into
        // the region.
        if (wordReference.Parent is Org or End or Equ)
        {
            return; // These directives handle their own arguments; don't intercept.
        }

        context.CurrentRegion.Write(wordReference.Label.EquOrLocation, context.CurrentParameter?.Endian ?? default);
    }
}
