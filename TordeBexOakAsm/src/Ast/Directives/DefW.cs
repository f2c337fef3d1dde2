/*
 * Builds a DEFW directive node whose children are word literals, one per given value, in argument
 * order.
 */
using System.Linq;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Ast.Directives;

/// <summary>
/// Defines constant data within the text.
/// </summary>
public sealed class DefW : Directive
{
    internal const string DirectiveName = "DEFW";
    
    internal DefW() : base(DirectiveName)
    {
    }
    
    /// <summary>
    /// Each child counts two bytes toward location under a DEFW parent.
    /// </summary>
    internal DefW(ushort word, params ushort[] others) : base(DirectiveName, others.Prepend(word).Select(w => new WordLiteral(w)))
    {
    }
}
