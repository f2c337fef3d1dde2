/*
 * Replaces each parsed Command with a directive or an opcode. Directive names are tried first, so
 * a name that matches both becomes a directive.
 */
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Parsing;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class CommandResolver : NodeProcessor<AssembleContext, OakAsmNode, Command>
{
    private readonly DirectiveResolver directiveResolver;
    private readonly OpcodeResolver opcodeResolver;

    internal CommandResolver(DirectiveResolver directiveResolver, OpcodeResolver opcodeResolver)
    {
        this.directiveResolver = directiveResolver;
        this.opcodeResolver = opcodeResolver;
    }

    /// <summary>
    /// The original command is returned in every case. Any change to the tree comes from
    /// ReplaceWith.
    /// </summary>
    protected override Command Process(AssembleContext context, Command node)
    {
        if (directiveResolver.TryResolveCommand(node, out var directive))
        {
            node.ReplaceWith(directive);
            return node;
        }

        if (opcodeResolver.TryResolveCommand(node, out var opcode))
        {
            node.ReplaceWith(opcode);
            return node;
        }

        // When neither resolver matches, the command stays in the tree with this error attached.
        node.AddError("Unknown directive or opcode.");
        return node;
    }
}
