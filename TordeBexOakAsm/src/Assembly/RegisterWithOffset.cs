/*
 * Pairs a register with a signed byte offset and expands into two nodes in a fixed order: the
 * register first, then the offset.
 */
using System.Collections;
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Assembly;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public readonly struct RegisterWithOffset<TRegister> : IToNodes
    where TRegister : Ast.Register, new()
{
    private readonly TRegister register;
    private readonly sbyte offset;

    internal RegisterWithOffset(TRegister register, sbyte offset)
    {
        this.offset = offset;
        this.register = register;
    }

    /// <summary>
    /// An offset of 0 still yields an OffsetLiteral, so the result always has two nodes.
    /// </summary>
    public IEnumerable<Ast.OakAsmNode> ToNodes()
    {
        yield return register;
        yield return new Ast.Literals.OffsetLiteral(offset);
    }
}
