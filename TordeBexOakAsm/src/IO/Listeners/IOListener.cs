/*
 * Base class for output listeners. Before a node that is a direct child of the current opcode is
 * handled, it selects the matching parameter.
 */
using TordeBex.Ast.Listening;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.IO.Listeners;

internal abstract class IOListener<T> : Listener<Context, OakAsmNode, T>
    where T : OakAsmNode
{
    protected override void BeforeListenToNode(Context context, T node)
    {
        if (node.Parent == context.CurrentOpcode)
        {
            // Positions the region at the operand's slot when the parameter has a template offset.
            // The parameter stays selected until the opcode finishes.
            context.CurrentParameter = context.CurrentOpcode.Definition.Parameters[node.IndexInParent];
            if (context.CurrentParameter.TemplateOffset is not null)
            {
                // An opcode that starts at region position 10 with a template offset of 2 has this
                // operand written at position 12.
                context.CurrentRegion.Position = context.CurrentOpcodePosition + context.CurrentParameter.TemplateOffset.Value;
            }
        }
    }
}
