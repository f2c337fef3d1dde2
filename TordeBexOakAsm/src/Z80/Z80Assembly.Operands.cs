// The operands callers write in the Z80Assembly methods: RL(B), JR(NZ, "loop"), RES2([HL]),
// SET4([IX + 5], A). Each use makes a new node, as a node has one parent.

using TordeBex.OakAsm.Assembly;

namespace TordeBex.OakAsm.Z80;

// ReSharper disable InconsistentNaming

public static partial class Z80Assembly
{
    public static RegisterA A => new();
    public static RegisterB B => new();

    /// <summary>
    /// C is both the register and the carry condition; it converts to whichever the method takes.
    /// </summary>
    public static RegisterOrCondition<RegisterC, ConditionC> C => default;

    public static RegisterD D => new();
    public static RegisterE E => new();
    public static RegisterH H => new();
    public static RegisterL L => new();
    public static RegisterHL HL => new();
    public static RegisterIX IX => new();
    public static RegisterIY IY => new();
    public static ConditionNC NC => new();
    public static ConditionZ Z => new();
    public static ConditionNZ NZ => new();
    public static ConditionP P => new();
    public static ConditionPE PE => new();
    public static ConditionPO PO => new();
}
