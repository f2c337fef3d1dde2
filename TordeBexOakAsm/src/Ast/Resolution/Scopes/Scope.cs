/*
 * Scope state used while labels are defined; TryAddLabel returns the scope for the next label.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeBex.OakAsm.Ast.Resolution.Scopes;

internal abstract class Scope
{
    internal abstract (bool Handled, Scope NewScope) TryAddLabel(Label label, out string? error);
    internal abstract Label? TryFindLabel(string label);
}
