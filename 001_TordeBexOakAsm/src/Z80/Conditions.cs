// Conditions as operand types of the Z80Assembly methods; each use makes a new node.

using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Z80;

public sealed partial class ConditionC : Condition
{
    public ConditionC()
        : base("C")
    {
    }
}

public sealed partial class ConditionNC : Condition
{
    public ConditionNC()
        : base("NC")
    {
    }
}

public sealed partial class ConditionZ : Condition
{
    public ConditionZ()
        : base("Z")
    {
    }
}

public sealed partial class ConditionNZ : Condition
{
    public ConditionNZ()
        : base("NZ")
    {
    }
}

public sealed partial class ConditionP : Condition
{
    public ConditionP()
        : base("P")
    {
    }
}

public sealed partial class ConditionPE : Condition
{
    public ConditionPE()
        : base("PE")
    {
    }
}

public sealed partial class ConditionPO : Condition
{
    public ConditionPO()
        : base("PO")
    {
    }
}
