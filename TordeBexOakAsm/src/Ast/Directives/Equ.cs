/*
 * Builds an EQU directive node holding at most one value, as a byte or word literal depending on
 * the constructor chosen.
 */
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Ast.Directives;

/// <summary>
/// The <c>EQU</c> directive.
/// </summary>
public sealed class Equ : Directive
{
    internal const string DirectiveName = "EQU";
    
    internal Equ() : base(DirectiveName)
    {
    }

    internal Equ(byte value) : base(DirectiveName, new ByteLiteral(value))
    {
    }
    
    internal Equ(ushort value) : base(DirectiveName, new WordLiteral(value))
    {
    }
}
