/*
 * Maps directive names to factories and converts a Command into a new directive node. The new node
 * carries the command's source position and children.
 */
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Parsing;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class DirectiveResolver
{
    /// <summary>
    /// One shared instance. The private constructor prevents creating others.
    /// </summary>
    public static readonly DirectiveResolver Instance = new();

    /// <summary>
    /// Lookups ignore case, so "org" and "ORG" both produce an Org.
    /// </summary>
    private readonly FrozenDictionary<string, Func<Directive>> directives = new Dictionary<string, Func<Directive>>(StringComparer.OrdinalIgnoreCase)
    {
        { "DEFB", () => new DefB() },
        { "DEFW", () => new DefW() },
        { "END", () => new End() },
        { "EQU", () => new Equ() },
        { "ORG", () => new Org() }
    }.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

    private DirectiveResolver()
    {
    }

    internal bool TryResolveCommand(Command command, [NotNullWhen(true)] out Directive? directive)
    {
        if (directives.TryGetValue(command.Name, out var directiveFactory))
        {
            // Each factory call creates a new node, so no directive instance is shared between
            // tree positions.
            directive = directiveFactory();
            directive.SourcePosition = command.SourcePosition;
            // The command's children are moved onto the directive before the caller swaps the
            // command out of the tree.
            directive.Children.Move(command.Children);

            return true;
        }

        directive = null;
        return false;
    }
}
