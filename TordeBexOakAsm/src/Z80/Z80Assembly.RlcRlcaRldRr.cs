/*
 * Builds Opcode values for the Z80 rotate mnemonics RLC, RLCA, RLD and RR. Each method only calls
 * the Opcode constructor, passing its own method name as the mnemonic string and then the operands
 * in the order they were given. Operands are typed register markers, so which operand combinations
 * compile depends entirely on which overloads exist here. Each memory operand has two entry
 * points: one takes a ValueAt wrapper directly, and the other takes a ReadOnlySpan whose value is
 * pulled out by GetValueFromSpan and wrapped again. Both entry points therefore hand the
 * constructor the same operand type. No state is shared, so calls may come in any order.
 */
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// The mnemonic text comes from nameof(RLC), so renaming this method changes the instruction
    /// name stored in every Opcode it returns. The indexed memory operand goes first and the
    /// register second, and that order is kept in the constructor call.
    /// </summary>
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new(nameof(RLC), offset, registerA);
    /// <summary>
    /// This is the span form of the overload above. GetValueFromSpan receives the span together
    /// with the string "offset" produced by nameof(offset). Its result is wrapped in a new ValueAt
    /// of the same generic type, so the Opcode ends up with the same operand shape as the ValueAt
    /// overload.
    /// </summary>
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new(nameof(RLC), offset, registerB);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    /// <summary>
    /// As with A and B, only the register marker type changes from one overload to the next. The
    /// constructor call stays the same apart from that argument.
    /// </summary>
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new(nameof(RLC), offset, registerC);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new(nameof(RLC), offset, registerD);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new(nameof(RLC), offset, registerE);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new(nameof(RLC), offset, registerH);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new(nameof(RLC), offset, registerL);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    /// <summary>
    /// With IY and no register, the Opcode carries just the single memory operand after the
    /// mnemonic.
    /// </summary>
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset) => new(nameof(RLC), offset);
    /// <summary>
    /// This is the span counterpart of the IY form. It goes through GetValueFromSpan and a fresh
    /// ValueAt&lt;RegisterWithOffset&lt;RegisterIY&gt;&gt; before construction.
    /// </summary>
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new(nameof(RLC), offset, registerA);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new(nameof(RLC), offset, registerB);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new(nameof(RLC), offset, registerC);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new(nameof(RLC), offset, registerD);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new(nameof(RLC), offset, registerE);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new(nameof(RLC), offset, registerH);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    public static Opcode RLC(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new(nameof(RLC), offset, registerL);
    public static Opcode RLC(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new(nameof(RLC), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    /// <summary>
    /// Register-only forms pass exactly one operand. Each register is its own type, so every
    /// register needs its own overload rather than one shared parameter.
    /// </summary>
    public static Opcode RLC(RegisterA registerA) => new(nameof(RLC), registerA);
    public static Opcode RLC(RegisterB registerB) => new(nameof(RLC), registerB);
    public static Opcode RLC(RegisterC registerC) => new(nameof(RLC), registerC);
    public static Opcode RLC(RegisterD registerD) => new(nameof(RLC), registerD);
    public static Opcode RLC(RegisterE registerE) => new(nameof(RLC), registerE);
    public static Opcode RLC(RegisterH registerH) => new(nameof(RLC), registerH);
    public static Opcode RLC(RegisterL registerL) => new(nameof(RLC), registerL);
    /// <summary>
    /// RLCA takes no operands, so the Opcode is built from the mnemonic string alone.
    /// </summary>
    public static Opcode RLCA() => new(nameof(RLCA));
    /// <summary>
    /// RLD also takes no operands and gives a mnemonic-only Opcode.
    /// </summary>
    public static Opcode RLD() => new(nameof(RLD));
    /// <summary>
    /// For the byte addressed by HL the operand type is ValueAt&lt;RegisterHL&gt; rather than an
    /// offset type. This keeps HL memory operands distinct from the IX and IY displacement forms.
    /// </summary>
    public static Opcode RR(ValueAt<RegisterHL> valueAtRegisterHL) => new(nameof(RR), valueAtRegisterHL);
    /// <summary>
    /// The parameter name valueAtRegisterHL is what nameof passes to GetValueFromSpan here, not
    /// "offset". The extracted value is wrapped in ValueAt&lt;RegisterHL&gt; before being passed
    /// on.
    /// </summary>
    public static Opcode RR(ReadOnlySpan<RegisterHL> valueAtRegisterHL) => new(nameof(RR), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));
    /// <summary>
    /// This is the IX-indexed RR form with no register, giving an Opcode with one operand.
    /// </summary>
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new(nameof(RR), offset);
    /// <summary>
    /// This is the span variant of the IX form above, unwrapped and rewrapped in the same way as
    /// the RLC span overloads.
    /// </summary>
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) => new(nameof(RR), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));
    /// <summary>
    /// RR with an IX-indexed operand and a register follows the same memory-first, register-second
    /// order as the RLC overloads.
    /// </summary>
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new(nameof(RR), offset, registerA);
    /// <summary>
    /// Span input is converted to ValueAt&lt;RegisterWithOffset&lt;RegisterIX&gt;&gt; first, so the
    /// register remains the second constructor argument.
    /// </summary>
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new(nameof(RR), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new(nameof(RR), offset, registerB);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new(nameof(RR), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new(nameof(RR), offset, registerC);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new(nameof(RR), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new(nameof(RR), offset, registerD);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new(nameof(RR), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new(nameof(RR), offset, registerE);
    public static Opcode RR(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new(nameof(RR), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    /// <summary>
    /// The H variant passes the RegisterH marker as the second operand, after the IX-indexed memory
    /// operand.
    /// </summary>
    public static Opcode RR(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new(nameof(RR), offset, registerH);
}
