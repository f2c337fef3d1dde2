/*
 * Builds a DEFB directive node whose children are literal nodes made from the given data values.
 */
using TordeBex.OakAsm.Assembly;
using System.Linq;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Ast.Directives;

/// <summary>
/// Defines constant data within the text.
/// </summary>
public sealed class DefB : Directive
{
    internal const string DirectiveName = "DEFB";
    
    internal DefB() : base(DirectiveName)
    {
    }

    /// <summary>
    /// Example: "AB" then (byte)1 gives a StringLiteral followed by a ByteLiteral, in that order.
    /// </summary>
    internal DefB(DataValue value, params DataValue[] others) : base(DirectiveName, others.Prepend(value).Select(v => v.ToNode()))
    {
    }
}
