/*
 * Builds Z80 rotate-right instruction values: each static method returns a new Opcode holding the
 * mnemonic text "RR", "RRA" or "RRC" plus the operands it was given, in the order given. Memory
 * operands arrive either already wrapped in ValueAt or as a ReadOnlySpan. The span is reduced to
 * one element by GetValueFromSpan and then wrapped in ValueAt, so both forms yield the same
 * operand shape. Each register is its own type, so the C# compiler picks the overload, and a
 * combination with no matching overload in the class does not compile. None of these methods keeps
 * state between calls.
 */
namespace TordeBex.OakAsm.Z80;

using System;
using System.Diagnostics.CodeAnalysis;
using Assembly;
using Ast;

public static partial class Z80Assembly
{
    /// <summary>
    /// Span form of the indexed operand. The span is handed to GetValueFromSpan together with
    /// nameof(offset), which evaluates to the string "offset". The returned element is wrapped in
    /// ValueAt&lt;RegisterWithOffset&lt;RegisterIX&gt;&gt; before the Opcode is built, so the
    /// result has the same shape the ValueAt overload builds for that element. H is kept as the
    /// second operand, after the memory operand.
    /// </summary>
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    /// <summary>
    /// Takes the already wrapped operand and passes it through unchanged. It differs from the next
    /// overload only in how the memory operand is supplied.
    /// </summary>
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RR", offset, registerL);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    /// <summary>
    /// Single-operand IY form: the Opcode holds only the memory operand, with no register after it.
    /// </summary>
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset) =>
        new("RR", offset);
    /// <summary>
    /// Because the parameter is a ReadOnlySpan, a one-element collection expression such as [x] can
    /// be written at the call site. How an empty or longer span is handled rests with
    /// GetValueFromSpan, not with this method.
    /// </summary>
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));
    /// <summary>
    /// From here down to the L variant, the IY overloads repeat one pattern for each of the
    /// registers A, B, C, D, E, H and L. Each register gets a ValueAt overload and a span overload,
    /// and the register is always the last operand.
    /// </summary>
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RR", offset, registerA);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RR", offset, registerB);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RR", offset, registerC);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new("RR", offset, registerD);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new("RR", offset, registerE);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new("RR", offset, registerH);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new("RR", offset, registerL);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new("RR", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    /// <summary>
    /// Register-only forms: the single operand is the register value itself, with no ValueAt
    /// wrapping, so these never collide with the memory forms above.
    /// </summary>
    public static Opcode RR(RegisterA registerA) =>
        new("RR", registerA);
    public static Opcode RR(RegisterB registerB) =>
        new("RR", registerB);
    public static Opcode RR(RegisterC registerC) =>
        new("RR", registerC);
    public static Opcode RR(RegisterD registerD) =>
        new("RR", registerD);
    public static Opcode RR(RegisterE registerE) =>
        new("RR", registerE);
    public static Opcode RR(RegisterH registerH) =>
        new("RR", registerH);
    public static Opcode RR(RegisterL registerL) =>
        new("RR", registerL);
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static Opcode RRA() =>
        new("RRA");
    /// <summary>
    /// Memory through HL: there is no offset here, so the operand type is plain
    /// ValueAt&lt;RegisterHL&gt; rather than a RegisterWithOffset.
    /// </summary>
    public static Opcode RRC(ValueAt<RegisterHL> valueAtRegisterHL) =>
        new("RRC", valueAtRegisterHL);
    /// <summary>
    /// Unwraps a ReadOnlySpan&lt;RegisterHL&gt; the same way as the indexed span forms. The name
    /// passed along is nameof(valueAtRegisterHL), that is the string "valueAtRegisterHL".
    /// </summary>
    public static Opcode RRC(ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new("RRC", new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));
    /// <summary>
    /// The RRC indexed forms mirror the RR ones. A bare IX memory operand comes first, then
    /// overloads that add A through L as a second operand, each as a ValueAt and span pair.
    /// </summary>
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset) =>
        new("RRC", offset);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RRC", offset, registerA);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RRC", offset, registerB);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new("RRC", offset, registerC);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new("RRC", offset, registerD);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new("RRC", offset, registerE);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new("RRC", offset, registerH);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RRC", offset, registerL);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    /// <summary>
    /// These are the IY counterparts of the IX RRC overloads and are built the same way. Only the
    /// type argument of RegisterWithOffset differs, and that is what lets the compiler tell an IX
    /// operand from an IY one.
    /// </summary>
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIY>> offset) =>
        new("RRC", offset);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RRC", offset, registerA);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RRC", offset, registerB);
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    public static Opcode RRC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RRC", offset, registerC);
    /// <summary>
    /// The span holding the IY operand is unwrapped under the name "offset" and wrapped in ValueAt.
    /// C then follows it, so the Opcode's operands are the memory operand first and the register
    /// second.
    /// </summary>
    public static Opcode RRC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RRC", new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);
}
