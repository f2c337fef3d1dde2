/*
 * Lets one register operand match either a plain value-at-register parameter or a
 * value-at-register-with-offset parameter. Each form is chosen through an implicit conversion.
 */
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Assembly;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public readonly struct ValueAtRegisterOrRegisterWithZeroOffset<TRegister>
    where TRegister : Ast.Register, new()
{
    private readonly TRegister register;

    internal ValueAtRegisterOrRegisterWithZeroOffset(TRegister register) => this.register = register;

    /// <summary>
    /// Supplies an offset of 0, so the expanded nodes are the register followed by
    /// OffsetLiteral(0).
    /// </summary>
    public static implicit operator ValueAt<RegisterWithOffset<TRegister>>(ValueAtRegisterOrRegisterWithZeroOffset<TRegister> valueAt) => new(new RegisterWithOffset<TRegister>(valueAt.register, 0));

    public static implicit operator ValueAt<TRegister>(ValueAtRegisterOrRegisterWithZeroOffset<TRegister> valueAt) => new(valueAt.register);
}
