/*
 * Writes numeric literal arguments of one integer type. It uses the number format of the enclosing
 * opcode or directive and falls back to the default format when that is not set.
 */
using System.Numerics;
using System.Text;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal class NumericLiteralListener<T> : ArgumentListener<NumericLiteral<T>>
    where T : IBinaryInteger<T>
{
    protected sealed override void WriteText(StringBuilder assembly, FormattingConfiguration configuration, NumericLiteral<T> numeric)
    {
        var isPort = IsPort(numeric);

        // A number filling an opcode's Port parameter is wrapped in brackets. For example, a value
        // written as 12 becomes (12).
        if (isPort)
        {
            assembly.Append('(');
        }

        var format = GetNumberFormat(configuration, numeric) ?? configuration.Defaults.Numbers;

        WriteNumber(assembly, configuration, format, numeric);

        if (isPort)
        {
            assembly.Append(')');
        }
    }

    /// <summary>
    /// Virtual so a subclass can change how the value itself is written, while the bracket handling
    /// and the choice of format stay in WriteText.
    /// </summary>
    protected virtual void WriteNumber(StringBuilder assembly, FormattingConfiguration configuration, NumberFormat format, NumericLiteral<T> numeric)
    {
        assembly.Append(numeric.Value, format);
    }

    private static NumberFormat? GetNumberFormat(FormattingConfiguration configuration, OakAsmNode node) => GetMnemonicConfiguration(configuration, node).Numbers;

    /// <summary>
    /// A number sitting in an opcode's Port parameter is wrapped in brackets. This relies on
    /// the child index matching the definition's parameter index.
    /// </summary>
    private static bool IsPort(NumericLiteral<T> numeric) => numeric.Parent is Opcode { IsResolved: true } opcode && opcode.Definition.Parameters[opcode.Children.IndexOf(numeric)].Type == ParameterType.Port;
}
