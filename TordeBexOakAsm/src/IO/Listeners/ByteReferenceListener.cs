/*
 * Emits the byte from the EQU that follows the referenced label. ByteValue throws when the label
 * has no EQU.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class ByteReferenceListener : IOListener<ByteReference>
{
    protected override void ListenToNode(Context context, ByteReference byteReference)
    {
        context.CurrentRegion.Write(byteReference.Label.ByteValue);
    }
}
