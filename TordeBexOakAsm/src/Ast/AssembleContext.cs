/*
 * Holds the state shared by the resolution passes: a running location that processors read and
 * advance, and a list that pairs each reference with the scope in effect where it appears. The
 * scope list is built once, on first access, by walking the root's descendants in order.
 */
using TordeBex.OakAsm.Ast.Resolution.Scopes;

namespace TordeBex.OakAsm.Ast;

internal sealed class AssembleContext
{
    private readonly Lazy<IReadOnlyList<(Reference, Scope)>> scopes;

    public AssembleContext(OakAsmNode root, Location defaultLocation)
    {
        // The root is captured here, but the walk only runs the first time Scopes is read. After
        // that, the same list is returned.
        scopes = new Lazy<IReadOnlyList<(Reference, Scope)>>(() => DetermineScopes(root));
        Location = defaultLocation;
    }

    internal Location Location { get; set; }

    internal IReadOnlyList<(Reference, Scope)> Scopes => scopes.Value;

    private static IReadOnlyList<(Reference, Scope)> DetermineScopes(OakAsmNode node)
    {
        var result = new List<(Reference, Scope)>();
        // Every walk starts in a fresh global scope. Until the first label, references are paired
        // with this scope.
        var currentScope = (Scope)new GlobalScope();
        foreach (var descendent in node.Descendents)
        {
            switch (descendent)
            {
                case Reference reference:
                    // References are recorded in document order, together with whatever scope the
                    // most recent label produced.
                    result.Add((reference, currentScope));
                    break;
                case Label label:
                    // When the returned flag is true, the out error is attached to the label.
                    var (handled, newScope) = currentScope.TryAddLabel(label, out var error);
                    if (handled)
                    {
                        label.AddError(error);
                    }

                    // The returned scope replaces the current one whether or not an error was
                    // added. References after this label pair with the new scope.
                    currentScope = newScope;
                    break;
            }
        }

        return result;
    }
}
