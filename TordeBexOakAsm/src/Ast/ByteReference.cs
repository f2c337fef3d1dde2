/*
 * A label reference used where a byte is expected. It advances the location by one byte only
 * inside a DEFB, and by zero bytes anywhere else.
 */
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Ast;

public sealed class ByteReference : Reference, IIncreasesLocation
{
    internal ByteReference(string name)
        : base(NodeType.ByteReference, name)
    {
    }

    ushort IIncreasesLocation.Length => (ushort)(Parent is DefB ? 1 : 0);
}
