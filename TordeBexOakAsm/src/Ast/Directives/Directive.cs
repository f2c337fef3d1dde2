/*
 * Base for directive nodes: every constructor passes NodeType.Directive and the name to NamedNode,
 * with child nodes taken from an array or a sequence.
 */
using TordeBex.Ast;
using System.Collections.Generic;

namespace TordeBex.OakAsm.Ast.Directives;

/// <summary>
/// Represents a directive in source code such as <c>EQU</c>.
/// </summary>
public abstract class Directive : NamedNode
{
    /// <summary>
    /// Used for directives with no operands.
    /// </summary>
    private protected Directive(string name) : base(NodeType.Directive, name)
    {
    }
    
    private protected Directive(string name, params OakAsmNode[] children) : base(NodeType.Directive, name, children)
    {
        Name = name;
    }
    
    private protected Directive(string name, IEnumerable<OakAsmNode> children) : base(NodeType.Directive, name, children)
    {
        Name = name;
    }
}
