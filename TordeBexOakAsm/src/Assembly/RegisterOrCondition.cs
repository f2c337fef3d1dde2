/*
 * Holds no data. It converts to a new default instance of either the register type or the
 * condition type, whichever the call site expects.
 */
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Assembly;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public readonly struct RegisterOrCondition<TRegister, TCondition>
    where TRegister : Ast.Register, new()
    where TCondition : Ast.Condition, new()
{
    public static implicit operator TRegister(RegisterOrCondition<TRegister, TCondition> _) => new();

    public static implicit operator TCondition(RegisterOrCondition<TRegister, TCondition> _) => new();
}
