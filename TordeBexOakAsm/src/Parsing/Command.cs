using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Parsing;

/// <summary>
/// A parsed mnemonic or directive name with its arguments, before resolution decides which it is.
/// </summary>
public sealed class Command : NamedNode
{
    public Command(string name, params OakAsmNode[] arguments)
        : base(NodeType.ParsingOnly, name, arguments)
    {
    }
}
