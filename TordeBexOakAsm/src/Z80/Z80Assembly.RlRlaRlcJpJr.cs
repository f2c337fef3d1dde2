/*
 * Builds Z80 instruction objects for the RL, RLA, RLC, JP and JR mnemonics, one static factory per
 * accepted operand combination. Each factory returns an Opcode made from the mnemonic text and its
 * operands, in the order they were passed. Because every register, condition and addressing form
 * is its own type, overload resolution picks the factory, and an operand combination with no
 * overload fails to compile. The span overloads take a collection-expression argument, pass it
 * through GetValueFromSpan, and wrap the result in a ValueAt, so they yield the same Opcode shape
 * as their ValueAt twins.
 */
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using static TordeBex.OakAsm.Z80.Z80Assembly;

namespace TordeBex.OakAsm.Z80;

// ReSharper disable InconsistentNaming

public static partial class Z80Assembly
{
    /// <summary>
    /// RL on the byte addressed by HL; the ValueAt wrapper marks the operand as the memory location
    /// rather than the register pair itself.
    /// </summary>
    public static Opcode RL(ValueAt<RegisterHL> valueAtRegisterHL) => new("RL", valueAtRegisterHL);

    /// <summary>
    /// A call such as RL([HL]) binds here, since a one-element collection expression converts to a
    /// ReadOnlySpan; GetValueFromSpan receives the span plus the parameter's name, and whatever it
    /// returns is wrapped in ValueAt&lt;RegisterHL&gt;, giving the same operand as the overload
    /// above. scoped keeps the span from escaping this call.
    /// </summary>
    public static Opcode RL(scoped ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new("RL", new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    /// <summary>
    /// Indexed form: the IX register together with its displacement travels as one
    /// RegisterWithOffset operand inside a ValueAt.
    /// </summary>
    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new("RL", offset);

    /// <summary>
    /// Span variant of the indexed form; the extracted RegisterWithOffset is rewrapped in ValueAt,
    /// so both call styles produce the same single operand.
    /// </summary>
    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) =>
        new("RL",
            new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Two-operand indexed form with a register destination; the memory operand comes first and the
    /// register second, and that order is kept in the Opcode.
    /// </summary>
    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RL", offset, registerA);

    /// <summary>
    /// Same operands as the ValueAt overload, but the operands go to the Opcode constructor as a
    /// collection expression of two elements. The memory operand stays first, so RL([IX + d], A)
    /// and the ValueAt call build matching opcodes; the remaining IX and IY pairs below repeat this
    /// pattern for B, C, D, E, H and L.
    /// </summary>
    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RL", offset, registerB);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new("RL", offset, registerC);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new("RL", offset, registerD);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new("RL", offset, registerE);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new("RL", offset, registerH);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RL", offset, registerL);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL]);

    /// <summary>
    /// IY counterparts of the IX overloads above; they differ only in the type argument of
    /// RegisterWithOffset, which keeps IX and IY operands apart at compile time.
    /// </summary>
    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset) => new("RL", offset);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) =>
        new("RL",
            new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RL", offset, registerA);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RL", offset, registerB);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RL", offset, registerC);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new("RL", offset, registerD);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new("RL", offset, registerE);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new("RL", offset, registerH);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH]);

    public static Opcode RL(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new("RL", offset, registerL);

    public static Opcode RL(scoped ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new("RL",
            [new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL]);

    /// <summary>
    /// Plain register forms take a single register operand with no memory wrapper.
    /// </summary>
    public static Opcode RL(RegisterA registerA) => new("RL", registerA);

    public static Opcode RL(RegisterB registerB) => new("RL", registerB);

    public static Opcode RL(RegisterC registerC) => new("RL", registerC);

    public static Opcode RL(RegisterD registerD) => new("RL", registerD);

    public static Opcode RL(RegisterE registerE) => new("RL", registerE);

    public static Opcode RL(RegisterH registerH) => new("RL", registerH);

    public static Opcode RL(RegisterL registerL) => new("RL", registerL);

    /// <summary>
    /// RLA has no operand overloads, so the Opcode carries the mnemonic alone.
    /// </summary>
    public static Opcode RLA() => new("RLA");
    /// <summary>
    /// RLC reuses the RL operand shapes under its own mnemonic, beginning with the byte addressed
    /// by HL.
    /// </summary>
    public static Opcode RLC(ValueAt<RegisterHL> valueAtRegisterHL) => new("RLC", valueAtRegisterHL);

    /// <summary>
    /// Span variant for HL, resolved through GetValueFromSpan just as in the RL version.
    /// </summary>
    public static Opcode RLC(scoped ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new("RLC", new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    /// <summary>
    /// Indexed IX form of RLC, packaged as one ValueAt operand.
    /// </summary>
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new("RLC", offset);

    /// <summary>
    /// Span variant of the IX form, rewrapped in ValueAt so it matches the overload above.
    /// </summary>
    public static Opcode RLC(scoped ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) =>
        new("RLC",
            new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Conditional absolute jump: the condition is the first operand and the target second;
    /// ReferenceOrWord lets the target be a symbolic reference or a 16-bit word.
    /// </summary>
    public static Opcode JP(ConditionNC conditionNC, ReferenceOrWord referenceOrWord) =>
        new("JP", conditionNC, referenceOrWord);

    /// <summary>
    /// Unconditional JP carries the target as its sole operand.
    /// </summary>
    public static Opcode JP(ReferenceOrWord referenceOrWord) => new("JP", referenceOrWord);

    public static Opcode JP(ConditionNZ conditionNZ, ReferenceOrWord referenceOrWord) =>
        new("JP", conditionNZ, referenceOrWord);

    public static Opcode JP(ConditionP conditionP, ReferenceOrWord referenceOrWord) =>
        new("JP", conditionP, referenceOrWord);

    public static Opcode JP(ConditionPE conditionPE, ReferenceOrWord referenceOrWord) =>
        new("JP", conditionPE, referenceOrWord);

    public static Opcode JP(ConditionPO conditionPO, ReferenceOrWord referenceOrWord) =>
        new("JP", conditionPO, referenceOrWord);

    public static Opcode JP(ConditionZ conditionZ, ReferenceOrWord referenceOrWord) =>
        new("JP", conditionZ, referenceOrWord);

    /// <summary>
    /// JR targets use ReferenceOrOffset rather than ReferenceOrWord, so an absolute-word target for
    /// JR does not bind here at compile time; the condition still comes first.
    /// </summary>
    public static Opcode JR(ConditionC conditionC, ReferenceOrOffset offset) => new("JR", conditionC, offset);

    public static Opcode JR(ConditionNC conditionNC, ReferenceOrOffset offset) => new("JR", conditionNC, offset);

    /// <summary>
    /// Unconditional relative jump with the target as its sole operand.
    /// </summary>
    public static Opcode JR(ReferenceOrOffset offset) => new("JR", offset);

    public static Opcode JR(ConditionNZ conditionNZ, ReferenceOrOffset offset) => new("JR", conditionNZ, offset);

    public static Opcode JR(ConditionZ conditionZ, ReferenceOrOffset offset) => new("JR", conditionZ, offset);
}
