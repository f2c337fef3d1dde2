/*
 * Writes an instruction's template bytes, then rewinds so argument listeners can patch operands in
 * place. Afterwards it moves past the whole instruction and clears the opcode state.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class OpcodeListener : IOListener<Opcode>
{
    protected override void ListenToNode(Context context, Opcode opcode)
    {
        context.CurrentOpcode = opcode;
        context.CurrentOpcodePosition = context.CurrentRegion.Position;
        context.CurrentRegion.Write(opcode.Definition.InstructionTemplate);
        // Rewinding to the start lets operand writes overwrite the template's slots.
        context.CurrentRegion.Position -= opcode.Definition.Length;
    }

    protected override void AfterListenToNode(Context context, Opcode node)
    {
        // The final position is the start plus the length, however far the operand writes moved
        // it.
        context.CurrentRegion.Position = context.CurrentOpcodePosition + context.CurrentOpcode!.Definition.Length;
        context.CurrentOpcode = null;
        context.CurrentParameter = null;
    }
}
