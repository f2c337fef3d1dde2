/*
 * Shared handling for opcode and directive arguments. Each argument appends to the text of the
 * current assembly line, so the line started by its opcode or directive must still be the last
 * line in the layout. The first argument gets a leading space unless it sits inside a ValueAt or
 * Port. Later arguments get a configurable comma separator, and each subclass supplies the
 * argument's own text through WriteText.
 */
using System.Text;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal abstract class ArgumentListener<TArgument> : LayoutListener<TArgument>
    where TArgument : OakAsmNode
{
    protected override void ListenToNode(Context context, TArgument argument)
    {
        if (argument.IsFirstChild)
        {
            if (!InsideValueAtOrPort(argument))
            {
                context.CurrentAssemblyLine.Assembly.Append(' ');
            }
        }
        else
        {
            WriteArgumentSeparator(context.Configuration, argument, context.CurrentAssemblyLine.Assembly);
        }

        WriteText(context.CurrentAssemblyLine.Assembly, context.Configuration, argument);
    }

    /// <summary>
    /// For example, with the space before commas off and the space after commas on, the separator
    /// is ", ".
    /// </summary>
    protected virtual void WriteArgumentSeparator(FormattingConfiguration configuration, TArgument argument, StringBuilder assembly)
    {
        if (configuration.Spacing.BeforeCommas)
        {
            assembly.Append(' ');
        }

        assembly.Append(',');

        if (configuration.Spacing.AfterCommas)
        {
            assembly.Append(' ');
        }
    }

    protected abstract void WriteText(StringBuilder assembly, FormattingConfiguration configuration, TArgument argument);

    protected static bool InsideValueAt(TArgument argument) => argument.Parent is ValueAt;

    private static bool InsideValueAtOrPort(TArgument argument) => argument.Parent is ValueAt or Port;

    /// <summary>
    /// Walks up through parents until it reaches a Directive or an Opcode and returns that
    /// section's settings. Reaching the Source root first throws.
    /// </summary>
    protected static MnemonicConfiguration GetMnemonicConfiguration(FormattingConfiguration configuration, OakAsmNode node)
    {
        while (true)
        {
            switch (node)
            {
                case Directive:
                    return configuration.Directives;

                case Opcode:
                    return configuration.Opcodes;

                case Source:
                    throw new InvalidOperationException($"{node.GetType().Name} is not in a {nameof(Directive)} or an {nameof(Opcode)}.");

                default:
                    node = node.Parent!;
                    break;
            }
        }
    }
}
