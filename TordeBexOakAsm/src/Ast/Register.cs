/*
 * A register operand with an index and a pair flag. ToNodes yields the register itself and nothing
 * else.
 */
using TordeBex.OakAsm.Assembly;

namespace TordeBex.OakAsm.Ast;

public class Register : NamedNode, IToNodes
{
    internal Register(string name)
        : base(NodeType.Register, name)
    {
    }

    public int Index { get; set; }
    public bool IsPair { get; set; }

    public IEnumerable<OakAsmNode> ToNodes()
    {
        yield return this;
    }

    public override string ToString() => $"Register {Name}";
}
