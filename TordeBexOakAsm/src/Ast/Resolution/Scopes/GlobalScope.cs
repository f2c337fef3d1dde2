/*
 * Top-level scope keyed by global label name. Each global label gets a LocalScope, which becomes
 * the current scope for the labels that follow.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeBex.OakAsm.Ast.Resolution.Scopes;

internal sealed class GlobalScope : Scope
{
    private readonly Dictionary<string, LocalScope> localScopes = [];

    /// <summary>
    /// Handled is true when an error was set. A repeated global name returns an InvalidScope, so
    /// local labels after it are rejected instead of joining the first label's scope.
    /// </summary>
    internal override (bool Handled, Scope NewScope) TryAddLabel(Label label, out string? error)
    {
        if (label.IsLocal)
        {
            error = "Cannot have local labels in global scope.";
            return (true, this);
        }

        if (localScopes.ContainsKey(label.Name))
        {
            error = $"The global label \"{label.Name}\" already exists.";
            return (true, new InvalidScope(this));
        }

        var localScope = new LocalScope(this, label);
        localScopes[label.Name] = localScope;
        error = null;
        return (false, localScope);
    }

    internal override Label? TryFindLabel(string label)
    {
        return localScopes.TryGetValue(label, out var localScope) ? localScope.Label : null;
    }
}
