using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class OpcodeListener : LayoutListener<Opcode>
{
    protected override void ListenToNode(Context context, Opcode opcode)
    {
        // As with EQU, a label line with no text yet takes the opcode, so it follows its label.
        if (context.PreviousLine is not AssemblyLine assemblyLine || assemblyLine.Assembly.Length != 0)
        {
            assemblyLine = context.Layout.AddAssemblyLine();
        }

        // The location shows only when the configuration includes it, and only once the opcode has one.
        assemblyLine.Location = opcode.Location.IsResolved ? opcode.Location : null;
        assemblyLine.Assembly.Append(opcode, context.Configuration.Opcodes.Case ?? context.Configuration.Defaults.Case);
    }
}
