/*
 * Holds an operand that is either a label name or a signed byte offset. It converts implicitly
 * from a string or an sbyte, and converts into exactly one AST node.
 */
using System.Collections;
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Assembly;

public readonly struct ReferenceOrOffset : IToNodes
{
    private readonly string? label;
    private readonly sbyte? value;

    private ReferenceOrOffset(String label)
    {
        this.label = label;
        value = null;
    }

    private ReferenceOrOffset(sbyte? value)
    {
        label = null;
        this.value = value;
    }

    public static implicit operator ReferenceOrOffset(String label) => new(label);

    public static implicit operator ReferenceOrOffset(sbyte value) => new(value);

    public static implicit operator Ast.OakAsmNode(ReferenceOrOffset referenceOrOffset) => referenceOrOffset.ToNode();

    [UsedImplicitly]
    private Ast.OakAsmNode ToNode() => label is null ? new Ast.Literals.OffsetLiteral(value!.Value) : new Ast.OffsetReference(label);

    /// <summary>
    /// Yields the same single node that the implicit conversion to OakAsmNode gives.
    /// </summary>
    public IEnumerable<Ast.OakAsmNode> ToNodes()
    {
        yield return ToNode();
    }
}
