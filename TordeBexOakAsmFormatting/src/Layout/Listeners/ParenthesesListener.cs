using System.Text;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

/// <summary>
/// Writes the brackets around a ValueAt or Port: the opening one before its children, the closing one after them.
/// </summary>
internal abstract class ParenthesesListener<TNode> : ArgumentListener<TNode>
    where TNode : OakAsmNode
{
    protected sealed override void WriteText(StringBuilder assembly, FormattingConfiguration configuration, TNode node)
    {
        assembly.Append('(');

        if (configuration.Spacing.InsideParentheses)
        {
            assembly.Append(' ');
        }
    }

    protected sealed override void AfterListenToNode(Context context, TNode node)
    {
        if (context.Configuration.Spacing.InsideParentheses)
        {
            context.CurrentAssemblyLine.Assembly.Append(' ');
        }

        context.CurrentAssemblyLine.Assembly.Append(')');
    }
}
