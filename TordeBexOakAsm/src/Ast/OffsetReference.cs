/*
 * A label reference emitted as a signed byte offset measured from the end of its instruction.
 */
namespace TordeBex.OakAsm.Ast;

public sealed class OffsetReference : Reference
{
    internal OffsetReference(string name)
        : base(NodeType.OffsetReference, name)
    {
    }
}
