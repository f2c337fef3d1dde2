/*
 * Resolves every reference recorded with its scope in context.Scopes by searching from that scope,
 * then sets the label or adds an error. The passed node is returned as is, since only the
 * references change.
 */
using System.Diagnostics.CodeAnalysis;
using TordeBex.Ast;
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Scopes;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class ReferenceResolver : Processor<AssembleContext, OakAsmNode>
{
    public override OakAsmNode Process(AssembleContext context, OakAsmNode node)
    {
        foreach (var (reference, scope) in context.Scopes)
        {
            var label = scope.TryFindLabel(reference.Name);
            if (label is not null)
            {
                reference.Label = label;
                continue;
            }
            
            reference.AddError($"Could not find a label named \"{reference.Name}\" in the current scope.");
        }
        
        return node;
    }
}
