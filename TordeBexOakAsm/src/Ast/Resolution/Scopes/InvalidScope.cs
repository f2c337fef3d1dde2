/*
 * Scope used after a duplicate global label. Local labels are rejected and this scope stays
 * current, while global labels and lookups go to the global scope, so the next new global label
 * leaves this state.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeBex.OakAsm.Ast.Resolution.Scopes;

internal sealed class InvalidScope(GlobalScope globalScope) : Scope
{
    internal override (bool Handled, Scope NewScope) TryAddLabel(Label label, out string? error)
    {
        if (!label.IsLocal)
        {
            return globalScope.TryAddLabel(label, out error);
        }
        
        error = "The current scope is invalid so cannot add local label.";
        return (true, this);
    }
    
    internal override Label? TryFindLabel(string label)
    {
        return globalScope.TryFindLabel(label);
    }
}
