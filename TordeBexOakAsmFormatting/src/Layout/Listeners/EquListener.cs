using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class EquListener : LayoutListener<Equ>
{
    protected override void ListenToNode(Context context, Equ equ)
    {
        // Reuses the previous line when it is an assembly line with no text yet, such as a label
        // line, so the name follows the label. The name takes the directives' case, as other directives do.
        if (context.PreviousLine is not AssemblyLine assemblyLine || assemblyLine.Assembly.Length != 0)
        {
            assemblyLine = context.Layout.AddAssemblyLine();
        }

        assemblyLine.Assembly.Append(equ, context.Configuration.Directives.Case ?? context.Configuration.Defaults.Case);
    }
}
