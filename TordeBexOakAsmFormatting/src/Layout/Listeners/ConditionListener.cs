/*
 * Writes a condition's name in the first case that is set: the conditions' case, then the opcodes'
 * case, then the default case.
 */
using System.Text;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class ConditionListener : ArgumentListener<Ast.Condition>
{
    protected override void WriteText(StringBuilder assembly, FormattingConfiguration configuration, Ast.Condition condition)
    {
        assembly.Append(condition, configuration.Opcodes.Conditions.Case ?? configuration.Opcodes.Case ?? configuration.Defaults.Case);
    }
}
