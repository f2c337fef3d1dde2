/*
 * Builds Opcode values for the SET mnemonic with a fixed bit number: SET0 overloads pass
 * BitLiteral(0) and SET1 overloads pass BitLiteral(1), followed by the operands in assembly order.
 * Overloads come in pairs, one taking a ValueAt memory operand directly and one taking a scoped
 * ReadOnlySpan that GetValueFromSpan turns into the value then wrapped in a new ValueAt, so both
 * spellings yield the same Opcode shape. C# overload resolution picks the variant from the static
 * operand types, so an operand combination without an overload fails to compile.
 */
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// Three operands in order: the bit, the indexed memory operand, then the register, as in the
    /// text form SET 0,(IY+d),E.
    /// </summary>
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new("SET", new BitLiteral(0), offset, registerE);

    /// <summary>
    /// The span form lets a caller pass the memory operand as a span, for example a one-element
    /// collection expression. Because the parameter is scoped, the span cannot outlive the call, so
    /// it is reduced to a value here and only that value is stored. The string "offset" passed
    /// along is the parameter's own name.
    /// </summary>
    public static Opcode SET0(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerE);

    /// <summary>
    /// Same as the IY-with-E pair above, with H as the trailing register.
    /// </summary>
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new("SET", new BitLiteral(0), offset, registerH);

    /// <summary>
    /// Span spelling of the IY-with-H form, unwrapped the same way.
    /// </summary>
    public static Opcode SET0(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerH);

    /// <summary>
    /// Same IY indexed form with L as the trailing register.
    /// </summary>
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new("SET", new BitLiteral(0), offset, registerL);

    /// <summary>
    /// Span spelling of the IY-with-L form.
    /// </summary>
    public static Opcode SET0(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerL);

    /// <summary>
    /// Register-only forms have two operands, the bit and the register, and no memory operand.
    /// </summary>
    public static Opcode SET0(RegisterA registerA) => new("SET", new BitLiteral(0), registerA);

    public static Opcode SET0(RegisterB registerB) => new("SET", new BitLiteral(0), registerB);

    public static Opcode SET0(RegisterC registerC) => new("SET", new BitLiteral(0), registerC);

    public static Opcode SET0(RegisterD registerD) => new("SET", new BitLiteral(0), registerD);

    /// <summary>
    /// This one-argument SET0(RegisterE) does not clash with the two-argument indexed form that
    /// also takes RegisterE, since the arity differs.
    /// </summary>
    public static Opcode SET0(RegisterE registerE) => new("SET", new BitLiteral(0), registerE);

    public static Opcode SET0(RegisterH registerH) => new("SET", new BitLiteral(0), registerH);

    public static Opcode SET0(RegisterL registerL) => new("SET", new BitLiteral(0), registerL);

    /// <summary>
    /// SET1 starts here: the bit literal becomes 1, and the first form targets the byte addressed
    /// by HL with no offset.
    /// </summary>
    public static Opcode SET1(ValueAt<RegisterHL> valueAtRegisterHL) => new("SET", new BitLiteral(1), valueAtRegisterHL);

    /// <summary>
    /// Span spelling of the HL form; the name "valueAtRegisterHL" is passed to GetValueFromSpan in
    /// place of "offset".
    /// </summary>
    public static Opcode SET1(scoped ReadOnlySpan<RegisterHL> valueAtRegisterHL) => new("SET", new BitLiteral(1), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, "valueAtRegisterHL")));

    /// <summary>
    /// Two-operand indexed form with no trailing register, so the Opcode has just the bit and the
    /// memory operand.
    /// </summary>
    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new("SET", new BitLiteral(1), offset);

    /// <summary>
    /// Span spelling of the IX form without a register.
    /// </summary>
    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")));

    /// <summary>
    /// From here the IX indexed forms add a trailing register, one value/span pair per register
    /// from A through L.
    /// </summary>
    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new("SET", new BitLiteral(1), offset, registerA);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerA);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new("SET", new BitLiteral(1), offset, registerB);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerB);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new("SET", new BitLiteral(1), offset, registerC);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerC);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new("SET", new BitLiteral(1), offset, registerD);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerD);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new("SET", new BitLiteral(1), offset, registerE);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerE);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new("SET", new BitLiteral(1), offset, registerH);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerH);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new("SET", new BitLiteral(1), offset, registerL);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerL);

    /// <summary>
    /// The IY indexed forms repeat the IX sequence, starting again with the form that has no
    /// trailing register.
    /// </summary>
    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset) => new("SET", new BitLiteral(1), offset);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")));

    /// <summary>
    /// IY indexed form with A appended as the third operand, followed by B, C, D, E, H and L in
    /// turn.
    /// </summary>
    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new("SET", new BitLiteral(1), offset, registerA);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerA);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new("SET", new BitLiteral(1), offset, registerB);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerB);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new("SET", new BitLiteral(1), offset, registerC);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerC);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new("SET", new BitLiteral(1), offset, registerD);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerD);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new("SET", new BitLiteral(1), offset, registerE);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerE);

    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new("SET", new BitLiteral(1), offset, registerH);

    public static Opcode SET1(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new("SET", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerH);

    /// <summary>
    /// IY with L via a ValueAt operand.
    /// </summary>
    public static Opcode SET1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new("SET", new BitLiteral(1), offset, registerL);
}
