// Registers as operand types of the Z80Assembly methods; each use makes a new node.

using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Z80;

public sealed partial class RegisterA : Register
{
    public RegisterA()
        : base("A")
    {
    }
}

public sealed partial class RegisterB : Register
{
    public RegisterB()
        : base("B")
    {
    }
}

public sealed partial class RegisterC : Register
{
    public RegisterC()
        : base("C")
    {
    }
}

public sealed partial class RegisterD : Register
{
    public RegisterD()
        : base("D")
    {
    }
}

public sealed partial class RegisterE : Register
{
    public RegisterE()
        : base("E")
    {
    }
}

public sealed partial class RegisterH : Register
{
    public RegisterH()
        : base("H")
    {
    }
}

public sealed partial class RegisterL : Register
{
    public RegisterL()
        : base("L")
    {
    }
}

public sealed partial class RegisterHL : Register
{
    public RegisterHL()
        : base("HL")
    {
    }
}

public sealed partial class RegisterIX : Register
{
    public RegisterIX()
        : base("IX")
    {
    }
}

public sealed partial class RegisterIY : Register
{
    public RegisterIY()
        : base("IY")
    {
    }
}
