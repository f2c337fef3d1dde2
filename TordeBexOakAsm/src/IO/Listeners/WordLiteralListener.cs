using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.IO.Listeners;

/// <summary>
/// Writes <see cref="WordLiteral"/> nodes. Directives (Org, End, Equ) are skipped since they handle
/// their own arguments.
/// </summary>
internal sealed class WordLiteralListener : IOListener<WordLiteral>
{
    protected override void ListenToNode(Context context, WordLiteral wordLiteral)
    {
        // A word argument of ORG, END or EQU is an address or constant, not output data.
        if (wordLiteral.Parent is Org or End or Equ)
        {
            return; // These directives handle their own arguments; don't intercept.
        }

        // Outside an instruction no parameter exists, so the default byte order is used.
        context.CurrentRegion.Write(wordLiteral.Value, context.CurrentParameter?.Endian ?? default);
    }
}
