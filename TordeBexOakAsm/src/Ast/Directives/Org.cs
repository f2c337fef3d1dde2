using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Ast.Directives;

/// <summary>
/// The <c>ORG</c> directive.
/// </summary>
public sealed class Org : Directive
{
    /// <summary>
    /// Shared by both constructors so the directive name cannot drift between them.
    /// </summary>
    internal const string DirectiveName = "ORG";
    
    internal Org() : base(DirectiveName)
    {
    }
    
    /// <summary>
    /// The address is stored as a word child. The Location property then requires exactly one
    /// WordLiteral child, so it fails on an Org built without one.
    /// </summary>
    internal Org(Location location) : base(DirectiveName, new WordLiteral((ushort)location))
    {
    }

    /// <summary>
    /// The location specified by the directive.
    /// </summary>
    public Location Location => new(Children.SingleOfType<WordLiteral>().Value);
}
