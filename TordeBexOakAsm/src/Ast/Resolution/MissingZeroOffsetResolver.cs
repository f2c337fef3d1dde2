/*
 * Appends a zero offset to a memory operand that gives only a register when the opcode's parameter
 * expects a register plus an offset.
 */
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class MissingZeroOffsetResolver : NodeProcessor<AssembleContext, OakAsmNode, Register>
{
    protected override OakAsmNode Process(AssembleContext context, Register node)
    {
        if (node.Parent is not ValueAt valueAt || valueAt.Parent is not Opcode { IsResolved: true } opcode)
        {
            return node;
        }

        // A ValueAt with more than one child already has its offset.
        if (valueAt.Children.Count > 1)
        {
            return node;
        }

        // The ValueAt's position among the opcode's children selects the parameter being checked.
        var index = opcode.Children.IndexOf(valueAt);
        if (opcode.Definition.Parameters[index].Type != ParameterType.ValueAtRegisterWithOffset)
        {
            return node;
        }

        // The ValueAt now holds the register followed by OffsetLiteral(0), so output writes a 0
        // byte for the offset.
        valueAt.Children.Add(new OffsetLiteral(0));

        return node;
    }
}
