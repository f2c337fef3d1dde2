/*
 * Scope of one global label that collects the local labels after it. Global labels are forwarded
 * to the global scope, which returns the next scope.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TordeBex.OakAsm.Ast.Resolution.Scopes;

internal sealed class LocalScope(GlobalScope globalScope, Label label) : Scope
{
    /// <summary>
    /// Local label names are compared exactly, as global label names are.
    /// </summary>
    private readonly Dictionary<string, Label> localLabels = [];

    public Label Label { get; } = label;

    internal override (bool Handled, Scope NewScope) TryAddLabel(Label label, out string? error)
    {
        if (!label.IsLocal)
        {
            return globalScope.TryAddLabel(label, out error);
        }

        // A repeated local name reports an error and keeps this scope.
        if (!localLabels.TryAdd(label.Name, label))
        {
            error = $"The scope with global label \"{Label.Name}\" already has a local label named \"{label.Name}\".";
            return (true, this);
        }

        error = null;
        return (false, this);
    }

    internal override Label? TryFindLabel(string label)
    {
        // Local labels are searched first, so a local label hides a global label with the same
        // name.
        return localLabels.TryGetValue(label, out var result) ? result : globalScope.TryFindLabel(label);
    }
}
