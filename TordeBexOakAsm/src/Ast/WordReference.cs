/*
 * A label reference emitted as a 16-bit value. Inside DEFW or DEFB it advances the location by two
 * bytes, and by zero anywhere else.
 */
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Ast;

public sealed class WordReference : Reference, IIncreasesLocation
{
    internal WordReference(string name)
        : base(NodeType.WordReference, name)
    {
    }

    ushort IIncreasesLocation.Length => Parent switch
    {
        DefW or DefB => 2,
        _ => 0
    };
}
