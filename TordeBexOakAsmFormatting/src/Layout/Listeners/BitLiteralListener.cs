/*
 * Writes a bit literal's value using the opcodes' bit number format, whichever node encloses it.
 */
using System.Text;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class BitLiteralListener : ArgumentListener<BitLiteral>
{
    protected override void WriteText(StringBuilder assembly, FormattingConfiguration configuration, BitLiteral bit)
    {
        assembly.Append(bit.Value, configuration.Opcodes.Bits);
    }
}
