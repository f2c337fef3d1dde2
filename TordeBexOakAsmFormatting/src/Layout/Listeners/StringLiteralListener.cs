/*
 * Writes a string argument wrapped in double quotes.
 */
using System.Text;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class StringLiteralListener : ArgumentListener<StringLiteral>
{
    protected override void WriteText(StringBuilder assembly, FormattingConfiguration configuration, StringLiteral literal)
    {
        assembly.Append('"');
        // The value is written as it is, with no case change, unlike registers and opcodes.
        assembly.Append(literal.Value);
        assembly.Append('"');
    }
}
