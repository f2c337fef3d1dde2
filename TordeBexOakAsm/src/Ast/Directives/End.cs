using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Ast.Directives;

/// <summary>
/// The <c>END</c> directive.
/// </summary>
public sealed class End : Directive
{
    internal const string DirectiveName = "END";
    
    internal End() : base(DirectiveName)
    {
    }

    /// <summary>
    /// The entry point is kept as a single word child, and EntryPoint reads that child back.
    /// </summary>
    internal End(Location entryPoint) : base(DirectiveName, new WordLiteral((ushort)entryPoint))
    {
    }

    /// <summary>
    /// The optional entry point for the program.
    /// </summary>
    public Location? EntryPoint => HasChildren ? new Location(((WordLiteral)Children.First).Value) : null;
}
