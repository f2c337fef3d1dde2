/*
 * A named opcode operand. IdentifierReplacer creates it with an upper-cased name.
 */
namespace TordeBex.OakAsm.Ast;

public class Condition : NamedNode
{
    internal Condition(string name)
        : base(NodeType.Condition, name)
    {
    }

    public override string ToString() => $"Condition {Name}";
}
