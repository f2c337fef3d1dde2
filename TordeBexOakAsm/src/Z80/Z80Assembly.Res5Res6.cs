/*
 * Builds assembler syntax nodes for the Z80 RES instruction with bit 5 and bit 6. Every method
 * returns a new Opcode whose mnemonic is "RES", whose first operand is a BitLiteral holding the
 * bit number, and whose remaining operands are the method's arguments in the order given. Memory
 * operands come in overload pairs: one takes a ready ValueAt, the other takes a ReadOnlySpan,
 * pulls one value out with GetValueFromSpan and wraps it in ValueAt itself. Either route hands the
 * Opcode the same kind of operand. The methods keep no state, so they may be called in any order.
 */
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// The span overload passes the string "offset", its parameter's own name, to GetValueFromSpan
    /// and wraps the result in a new ValueAt over the IX offset type. The result is Opcode("RES",
    /// BitLiteral(5), ValueAt(...), registerE): the register comes after the memory operand, not
    /// before it.
    /// </summary>
    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerE);

    /// <summary>
    /// The ValueAt argument is passed through as is, so the offset it holds reaches the Opcode
    /// unchanged. Only the span twin builds a wrapper of its own.
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new Opcode("RES", new BitLiteral(5), offset, registerH);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerH);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new Opcode("RES", new BitLiteral(5), offset, registerL);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerL);

    /// <summary>
    /// The IY forms repeat the IX shapes with RegisterIY as the type argument. This version has no
    /// trailing register, so the Opcode gets only two operands: the bit literal and the memory
    /// operand.
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset) => new Opcode("RES", new BitLiteral(5), offset);

    /// <summary>
    /// This is the same two-operand form, but the ValueAt is built here from the single value that
    /// GetValueFromSpan takes out of the span.
    /// </summary>
    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")));

    /// <summary>
    /// From here on, each IY pair adds one of the registers A, B, C, D, E, H or L as a third
    /// operand after the memory operand. Example: passing registerA gives Opcode("RES",
    /// BitLiteral(5), offset, registerA).
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new Opcode("RES", new BitLiteral(5), offset, registerA);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")), registerA);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new Opcode("RES", new BitLiteral(5), offset, registerB);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")), registerB);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new Opcode("RES", new BitLiteral(5), offset, registerC);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")), registerC);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new Opcode("RES", new BitLiteral(5), offset, registerD);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")), registerD);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new Opcode("RES", new BitLiteral(5), offset, registerE);

    /// <summary>
    /// The E form builds its ValueAt the same way as the other span overloads and differs from them
    /// only in its trailing register argument.
    /// </summary>
    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")), registerE);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new Opcode("RES", new BitLiteral(5), offset, registerH);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")), registerH);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new Opcode("RES", new BitLiteral(5), offset, registerL);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new Opcode("RES", new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIY>>(offset.GetValueFromSpan("offset")), registerL);

    /// <summary>
    /// The plain register forms have no memory operand and so no span twin, since a register needs
    /// no ValueAt wrapping. The Opcode gets just the bit literal followed by the register.
    /// </summary>
    public static Opcode RES5(RegisterA registerA) => new Opcode("RES", new BitLiteral(5), registerA);

    public static Opcode RES5(RegisterB registerB) => new Opcode("RES", new BitLiteral(5), registerB);

    public static Opcode RES5(RegisterC registerC) => new Opcode("RES", new BitLiteral(5), registerC);

    public static Opcode RES5(RegisterD registerD) => new Opcode("RES", new BitLiteral(5), registerD);

    public static Opcode RES5(RegisterE registerE) => new Opcode("RES", new BitLiteral(5), registerE);

    public static Opcode RES5(RegisterH registerH) => new Opcode("RES", new BitLiteral(5), registerH);

    /// <summary>
    /// The L form is the last bit 5 overload. Every bit 5 method in this class passes the same
    /// literal value 5 to BitLiteral.
    /// </summary>
    public static Opcode RES5(RegisterL registerL) => new Opcode("RES", new BitLiteral(5), registerL);

    /// <summary>
    /// RES6 repeats the overload shapes with BitLiteral(6) in place of 5. It starts with the form
    /// whose memory operand is a ValueAt over RegisterHL, which has no offset type argument.
    /// </summary>
    public static Opcode RES6(ValueAt<RegisterHL> valueAtRegisterHL) => new Opcode("RES", new BitLiteral(6), valueAtRegisterHL);

    /// <summary>
    /// The name string here is "valueAtRegisterHL", again the parameter's own name. Each span
    /// overload passes the name of its own argument to GetValueFromSpan.
    /// </summary>
    public static Opcode RES6(ReadOnlySpan<RegisterHL> valueAtRegisterHL) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterHL>(valueAtRegisterHL.GetValueFromSpan("valueAtRegisterHL")));

    /// <summary>
    /// These are the bit 6 IX forms without a trailing register: two operands, the bit literal and
    /// the memory operand.
    /// </summary>
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new Opcode("RES", new BitLiteral(6), offset);

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")));

    /// <summary>
    /// With a register, the operand order stays bit, then memory, then register, matching every bit
    /// 5 overload with three operands.
    /// </summary>
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new Opcode("RES", new BitLiteral(6), offset, registerA);

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerA);

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new Opcode("RES", new BitLiteral(6), offset, registerB);

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerB);

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new Opcode("RES", new BitLiteral(6), offset, registerC);

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerC);

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new Opcode("RES", new BitLiteral(6), offset, registerD);

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerD);

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new Opcode("RES", new BitLiteral(6), offset, registerE);

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerE);

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new Opcode("RES", new BitLiteral(6), offset, registerH);

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerH);

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new Opcode("RES", new BitLiteral(6), offset, registerL);

    /// <summary>
    /// This last span overload mirrors the bit 5 IX and L pair, differing only in the bit literal,
    /// which here is 6.
    /// </summary>
    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new Opcode("RES", new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIX>>(offset.GetValueFromSpan("offset")), registerL);
}
