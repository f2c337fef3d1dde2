/*
 * Wraps an operand that is read as a memory address. Converting to OakAsmNode passes all of the
 * wrapped operand's nodes to one Ast.ValueAt. The two-type variant holds nothing and becomes a
 * ValueAt over a new default register.
 */
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Assembly;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public readonly struct ValueAt<T> where T : IToNodes
{
    private readonly T at;

    internal ValueAt(T at)
    {
        this.at = at;
    }

    public static implicit operator Ast.OakAsmNode(ValueAt<T> valueAt) => new Ast.ValueAt(valueAt.at.ToNodes());
}

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public readonly struct ValueAt<TRegister, TCondition>
    where TRegister : Ast.Register, new()
    where TCondition : Ast.Condition, new()
{
    public static implicit operator ValueAt<TRegister>(ValueAt<TRegister, TCondition> _) => new(new TRegister());
}
