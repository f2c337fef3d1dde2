// Registers as operand types of the Z80Assembly methods; each use makes a new node.

using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Z80;

public sealed class RegisterA : Register
{
    public RegisterA()
        : base("A")
    {
    }
}

public sealed class RegisterB : Register
{
    public RegisterB()
        : base("B")
    {
    }
}

public sealed class RegisterC : Register
{
    public RegisterC()
        : base("C")
    {
    }
}

public sealed class RegisterD : Register
{
    public RegisterD()
        : base("D")
    {
    }
}

public sealed class RegisterE : Register
{
    public RegisterE()
        : base("E")
    {
    }
}

public sealed class RegisterH : Register
{
    public RegisterH()
        : base("H")
    {
    }
}

public sealed class RegisterL : Register
{
    public RegisterL()
        : base("L")
    {
    }
}

public sealed class RegisterHL : Register
{
    public RegisterHL()
        : base("HL")
    {
    }
}

public sealed class RegisterIX : Register
{
    public RegisterIX()
        : base("IX")
    {
    }

    /// <summary>
    /// The (IX+d) operand, written [IX + d] or [IX - d].
    /// </summary>
    public static RegisterWithOffset<RegisterIX> operator +(RegisterIX register, sbyte offset) => new(register, offset);

    public static RegisterWithOffset<RegisterIX> operator -(RegisterIX register, sbyte offset) => new(register, (sbyte)-offset);
}

public sealed class RegisterIY : Register
{
    public RegisterIY()
        : base("IY")
    {
    }

    /// <summary>
    /// The (IY+d) operand, written [IY + d] or [IY - d].
    /// </summary>
    public static RegisterWithOffset<RegisterIY> operator +(RegisterIY register, sbyte offset) => new(register, offset);

    public static RegisterWithOffset<RegisterIY> operator -(RegisterIY register, sbyte offset) => new(register, (sbyte)-offset);
}
