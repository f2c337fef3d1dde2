/*
 * Holds an operand that is either a label name or a 16-bit word. It converts implicitly from a
 * string or a ushort, and converts into one node: a WordReference or a WordLiteral.
 */
using System.Collections;
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Assembly;

public readonly struct ReferenceOrWord : IToNodes
{
    private readonly string? label;
    private readonly ushort? value;

    private ReferenceOrWord(string label)
    {
        this.label = label;
        value = null;
    }

    private ReferenceOrWord(ushort? value)
    {
        label = null;
        this.value = value;
    }

    public static implicit operator ReferenceOrWord(string label) => new(label);

    public static implicit operator ReferenceOrWord(ushort value) => new(value);

    public static implicit operator Ast.OakAsmNode(ReferenceOrWord referenceOrWord) => referenceOrWord.ToNode();

    [UsedImplicitly]
    private Ast.OakAsmNode ToNode() => label is null ? new Ast.Literals.WordLiteral(value!.Value) : new Ast.WordReference(label);

    public IEnumerable<Ast.OakAsmNode> ToNodes()
    {
        yield return ToNode();
    }
}
