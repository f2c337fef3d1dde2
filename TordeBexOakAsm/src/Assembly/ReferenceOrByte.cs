using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using System.Collections.Generic;

namespace TordeBex.OakAsm.Assembly;

/// <summary>
/// Represents either a reference to label on byte assembly data.
/// </summary>
public readonly struct ReferenceOrByte : IToNodes
{
    /// <summary>
    /// Exactly one of label or value is set by the constructors. A non-null label decides the node
    /// kind, and value is used only when label is null.
    /// </summary>
    private readonly string? label;
    private readonly byte? value;

    private ReferenceOrByte(string label)
    {
        // A label is emitted as a ByteReference and resolved later; it is not checked here.
        this.label = label;
    }

    private ReferenceOrByte(byte? value)
    {
        // Declared nullable, but the implicit conversion from byte always passes a value.
        this.value = value;
    }

    /// <summary>
    /// Converts a <c>string</c> to a <see cref="ReferenceOrByte"/>.
    /// </summary>
    /// <param name="label">The <c>string</c> value.</param>
    public static implicit operator ReferenceOrByte(string label) => new(label);

    /// <summary>
    /// Converts a <c>byte</c> to a <see cref="ReferenceOrByte"/>.
    /// </summary>
    /// <param name="value">The <c>byte</c> value.</param>
    public static implicit operator ReferenceOrByte(byte value) => new(value);

    /// <inheritdoc />
    public static implicit operator OakAsmNode(ReferenceOrByte referenceOrByte) => referenceOrByte.ToNode();

    /// <summary>
    /// Label wins when present; a default instance has neither field set and throws on
    /// value!.Value.
    /// </summary>
    private OakAsmNode ToNode() => label is null ? new ByteLiteral(value!.Value) : new ByteReference(label);

    /// <inheritdoc />
    public IEnumerable<OakAsmNode> ToNodes()
    {
        // Yields exactly one node, so a port built from this type always has a single child.
        yield return ToNode();
    }
}
