/*
 * Resolves opcode nodes against the definitions in the name lookup. TryResolveCommand turns a
 * command with a known opcode name into an Opcode node. Process then attaches the first definition
 * whose parameters match the node's arguments, or adds an error.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Parsing;

namespace TordeBex.OakAsm.Ast.Resolution.Opcodes;

internal sealed class OpcodeResolver(OpcodeNameLookup lookup) : NodeProcessor<AssembleContext, OakAsmNode, Opcode>
{
    protected override Opcode Process(AssembleContext context, Opcode opcode)
    {
        var resolved = TryResolve(opcode, out var error);
        if (resolved is not null)
        {
            opcode.Definition = resolved;
        }
        else
        {
            opcode.AddError(error);
        }

        return opcode;
    }

    internal bool TryResolveCommand(Command command, [NotNullWhen(true)] out Opcode? opcode)
    {
        if (lookup.Contains(command.Name))
        {
            // The lookup ignores case, so the stored name is upper-cased. The command's children
            // are moved over as the opcode's arguments.
            opcode = new Opcode(command.Name.ToUpperInvariant(), [])
            {
                SourcePosition = command.SourcePosition
            };
            opcode.Children.Move(command.Children.ToList());
            return true;
        }
        
        opcode = null;
        return false;
    }
    
    private OpcodeDefinition? TryResolve(Opcode opcode, out string? error)
    {
        if (!lookup.TryGet(opcode.Name, out var definitions))
        {
            error = $"The opcode {opcode.Name} does not exist.";
            return null;
        }
        
        // Several definitions can share a name. The first one whose parameter count and types
        // match wins, in the order the lookup was built from.
        var matching = definitions.FirstOrDefault(o => o.IsMatch(opcode));
        if (matching is null)
        {
            error = $"The opcode {opcode.Name} does not have valid arguments.";
            return null;
        }

        error = null;
        return matching;
    }
}
