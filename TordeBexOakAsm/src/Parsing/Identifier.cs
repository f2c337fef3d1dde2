using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Parsing;

/// <summary>
/// A parsed name that resolution turns into a register, condition or label reference.
/// </summary>
public sealed class Identifier : NamedNode
{
    public Identifier(string name)
        : base(NodeType.ParsingOnly, name)
    {
    }
}
