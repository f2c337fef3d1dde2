using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Assembly;

/// <summary>
/// Represents a port, aka <c>(nn)</c>.
/// </summary>
/// <typeparam name="T">The register or condition.</typeparam>
public readonly struct Port<T> where T: IToNodes
{
    /// <summary>
    /// Holds the operand that the port address is built from; it becomes the children of the AST
    /// Port node.
    /// </summary>
    private readonly T at;

    /// <summary>
    /// Creates a new <see cref="Port{T}"/>.
    /// </summary>
    /// <param name="at">The value it is at.</param>
    internal Port(T at)
    {
        // The stored value converts its contents through IToNodes, so the port address can be a
        // register, a byte or a label reference.
        this.at = at;
    }

    /// <summary>
    /// Converts a <see cref="Port{T}"/> to an AST <see cref="Port"/>.
    /// </summary>
    /// <param name="port">The <see cref="Port{T}"/>.</param>
    public static implicit operator Ast.Port(Port<T> port) => new(port.at.ToNodes());
}

/// <summary>
/// Represents a port at a register, aka <c>(c)</c>.
/// </summary>
/// <typeparam name="TRegister">The register or condition.</typeparam>
/// <typeparam name="TCondition">The condition.</typeparam>
public readonly struct Port<TRegister, TCondition>
    where TRegister : Register, new()
    where TCondition : Condition, new()
{
    /// <summary>
    /// Converts a <see cref="Port{TRegister, TCondition}"/> to a <see cref="Port{T}"/>.
    /// </summary>
    /// <param name="b">The <see cref="Port{TRegister, TCondition}"/>.</param>
    public static implicit operator Port<TRegister>(Port<TRegister, TCondition> b) => new(new TRegister());
}
