/*
 * Builds assembler instruction nodes for the Z80 RES instruction with bit 4 and bit 5. Each method
 * returns a new Opcode whose mnemonic is "RES" and whose operand list starts with a BitLiteral
 * holding the bit number. After it comes a memory or register operand and, in some indexed forms,
 * a further register. Memory operands come in overload pairs: one takes a ValueAt wrapper
 * directly, and the other takes a ReadOnlySpan, reduces it to one value through GetValueFromSpan
 * and wraps that value in a new ValueAt. Nothing is shared between calls, since each builds a
 * fresh Opcode and BitLiteral, so the methods can be called in any order.
 */
namespace TordeBex.OakAsm.Z80;

using System;
using Ast;
using Ast.Literals;
using Assembly;

public static partial class Z80Assembly
{
    /// <summary>
    /// RES 4 on the IX-with-offset memory operand with register C as a third operand; the Opcode
    /// keeps the order bit literal, memory operand, register.
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerC]);

    /// <summary>
    /// Span form of the overload above: the span and nameof(offset), which is the string "offset",
    /// go to GetValueFromSpan, and the returned value is wrapped in a new ValueAt. The resulting
    /// Opcode has the same three-operand shape as the ValueAt form.
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC]);

    /// <summary>
    /// Same IX pattern with register D as the third operand; only the register type differs from
    /// the C overload.
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerD]);

    /// <summary>
    /// Span counterpart of the D overload; like every span overload here, it gets a single value
    /// through GetValueFromSpan and wraps it in ValueAt.
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerE]);

    /// <summary>
    /// The span parameter is always named offset, so the name handed to GetValueFromSpan is
    /// "offset" in each indexed overload.
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerH]);

    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH]);

    /// <summary>
    /// Register L closes the IX-indexed RES 4 forms that carry a third register.
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerL]);

    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL]);

    /// <summary>
    /// IY-indexed RES 4 with no register operand, so the operand list has two entries: the bit
    /// literal and the memory operand.
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset) =>
        new Opcode("RES", [new BitLiteral(4), offset]);

    /// <summary>
    /// Span counterpart of the two-operand IY form; the ValueAt built from the span value is the
    /// list's second and last entry.
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset)))]);

    /// <summary>
    /// From here the IY forms repeat the IX pattern, each adding the named register as a third
    /// operand after the memory operand.
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerA]);

    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerB]);

    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerC]);

    /// <summary>
    /// As with IX, every IY register overload has a span twin that differs only in how the memory
    /// operand is obtained.
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerD]);

    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerE]);

    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerH]);

    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH]);

    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Opcode("RES", [new BitLiteral(4), offset, registerL]);

    /// <summary>
    /// The last IY-indexed RES 4 form, with register L as the third operand.
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Opcode("RES", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL]);

    /// <summary>
    /// Register forms have no span overload because there is no memory operand to wrap; for
    /// example, RES4 with register A yields RES with operands BitLiteral(4) and that register.
    /// </summary>
    public static Opcode RES4(RegisterA registerA) =>
        new Opcode("RES", [new BitLiteral(4), registerA]);

    public static Opcode RES4(RegisterB registerB) =>
        new Opcode("RES", [new BitLiteral(4), registerB]);

    public static Opcode RES4(RegisterC registerC) =>
        new Opcode("RES", [new BitLiteral(4), registerC]);

    /// <summary>
    /// Plain register D form; the operand list has two entries, as in the other plain register
    /// forms.
    /// </summary>
    public static Opcode RES4(RegisterD registerD) =>
        new Opcode("RES", [new BitLiteral(4), registerD]);

    public static Opcode RES4(RegisterE registerE) =>
        new Opcode("RES", [new BitLiteral(4), registerE]);

    public static Opcode RES4(RegisterH registerH) =>
        new Opcode("RES", [new BitLiteral(4), registerH]);

    /// <summary>
    /// The last plain register RES 4 form, with register L.
    /// </summary>
    public static Opcode RES4(RegisterL registerL) =>
        new Opcode("RES", [new BitLiteral(4), registerL]);

    /// <summary>
    /// RES 5 through HL: the ValueAt&lt;RegisterHL&gt; argument is placed in the list unchanged as
    /// the second operand.
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterHL> valueAtRegisterHL) =>
        new Opcode("RES", [new BitLiteral(5), valueAtRegisterHL]);

    /// <summary>
    /// The span form takes bare RegisterHL values and wraps the one GetValueFromSpan returns in
    /// ValueAt, so both HL overloads end with a ValueAt&lt;RegisterHL&gt; operand.
    /// </summary>
    public static Opcode RES5(ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new Opcode("RES", [new BitLiteral(5), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL)))]);

    /// <summary>
    /// IX-indexed RES 5 without a register operand; the bit literal changes from 4 to 5, but the
    /// operand order matches the RES4 forms.
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset) =>
        new Opcode("RES", [new BitLiteral(5), offset]);

    /// <summary>
    /// Span counterpart of the two-operand IX form for bit 5.
    /// </summary>
    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) =>
        new Opcode("RES", [new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset)))]);

    /// <summary>
    /// RES 5 with register A as the third operand after the IX-with-offset memory operand.
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Opcode("RES", [new BitLiteral(5), offset, registerA]);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Opcode("RES", [new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA]);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Opcode("RES", [new BitLiteral(5), offset, registerB]);

    /// <summary>
    /// Span counterpart of the B form; the wrapped value comes first after the bit literal, then
    /// register B.
    /// </summary>
    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Opcode("RES", [new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB]);

    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Opcode("RES", [new BitLiteral(5), offset, registerC]);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Opcode("RES", [new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC]);

    /// <summary>
    /// Register D variant of the three-operand IX form for bit 5.
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Opcode("RES", [new BitLiteral(5), offset, registerD]);

    public static Opcode RES5(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Opcode("RES", [new BitLiteral(5), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD]);

    /// <summary>
    /// Register E variant of the three-operand IX form for bit 5, built the same way as the A
    /// through D overloads above it.
    /// </summary>
    public static Opcode RES5(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new Opcode("RES", [new BitLiteral(5), offset, registerE]);
}
