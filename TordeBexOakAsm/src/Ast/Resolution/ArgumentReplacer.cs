/*
 * Base class for replacers that turn raw opcode arguments into typed nodes. It looks up the
 * definition parameter that matches an argument's position among the opcode's children.
 */
using System.Diagnostics.CodeAnalysis;
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Ast.Resolution;

internal abstract class ArgumentReplacer<TNode> : NodeReplacer<AssembleContext, OakAsmNode, TNode>
    where TNode : OakAsmNode
{
    private protected ArgumentReplacer()
    {
    }

    protected static bool TryGetParameter(OakAsmNode argument, [NotNullWhen(true)] out Parameter? parameter)
    {
        // The argument must be a direct child of an Opcode. Anything else gets an error on the
        // argument itself.
        if (argument.Parent is not Opcode opcode)
        {
            argument.AddError("Could not find opcode parent.");
            parameter = null;
            return false;
        }

        // An unresolved opcode has no parameter list, so lookup fails here without adding an
        // error.
        if (!opcode.IsResolved)
        {
            parameter = null;
            return false;
        }

        // Child position selects the parameter. The third argument, at index 2, maps to
        // Parameters[2].
        var index = opcode.Children.IndexOf(argument);
        // Extra arguments are reported on the opcode. For example, three arguments against a
        // two-parameter definition fail on index 2.
        if (index >= opcode.Definition.Parameters.Count)
        {
            opcode.AddError("Too many arguments specified.");
            parameter = null;
            return false;
        }

        parameter = opcode.Definition.Parameters[index];
        return true;
    }
}
