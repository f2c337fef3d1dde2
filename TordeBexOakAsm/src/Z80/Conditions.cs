// Conditions as operand types of the Z80Assembly methods; each use makes a new node.

using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Z80;

/// <summary>
/// Each class passes one fixed name, spelled as in the cc set of the opcode table, to the Condition
/// base. Z80Assembly exposes ConditionC only inside RegisterOrCondition together with RegisterC,
/// since C also names a register.
/// </summary>
public sealed class ConditionC : Condition
{
    public ConditionC()
        : base("C")
    {
    }
}

public sealed class ConditionNC : Condition
{
    public ConditionNC()
        : base("NC")
    {
    }
}

public sealed class ConditionZ : Condition
{
    public ConditionZ()
        : base("Z")
    {
    }
}

public sealed class ConditionNZ : Condition
{
    public ConditionNZ()
        : base("NZ")
    {
    }
}

public sealed class ConditionP : Condition
{
    public ConditionP()
        : base("P")
    {
    }
}

public sealed class ConditionPE : Condition
{
    public ConditionPE()
        : base("PE")
    {
    }
}

public sealed class ConditionPO : Condition
{
    public ConditionPO()
        : base("PO")
    {
    }
}
