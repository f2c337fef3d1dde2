/*
 * Builds Opcode values for the Z80 bit instructions RES with bit 7 and SET with bit 0. Each method
 * is a single expression that passes the mnemonic, a BitLiteral for the bit, and the operands to
 * the Opcode constructor in source order. Every operand form has its own overload, so the C#
 * compiler picks the form from the argument types. A memory operand is either a ready ValueAt,
 * used as is, or a ReadOnlySpan that GetValueFromSpan reduces to one value before it is wrapped in
 * a new ValueAt. Both paths therefore hand Opcode the same operand type. No state is shared and
 * calls need no order.
 */
namespace TordeBex.OakAsm.Z80;

using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Assembly;

public static partial class Z80Assembly
{
    /// <summary>
    /// Span form of RES 7,(IY+d),B. The span and the text "offset" from nameof go to
    /// GetValueFromSpan, and its result is wrapped in
    /// ValueAt&lt;RegisterWithOffset&lt;RegisterIY&gt;&gt;. That is exactly the operand the ValueAt
    /// overloads take directly. The register follows the memory operand, so the Opcode holds bit,
    /// memory and register in that order.
    /// </summary>
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new("RES", new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    /// <summary>
    /// Same instruction shape with C as the extra register, but the caller's ValueAt is passed
    /// through untouched, with no span handling or GetValueFromSpan call on this path.
    /// </summary>
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new("RES", new BitLiteral(7), offset, registerC);
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new("RES", new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new("RES", new BitLiteral(7), offset, registerD);
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new("RES", new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new("RES", new BitLiteral(7), offset, registerE);
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new("RES", new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new("RES", new BitLiteral(7), offset, registerH);
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new("RES", new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new("RES", new BitLiteral(7), offset, registerL);
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new("RES", new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    /// <summary>
    /// Register-only forms have no memory operand, so the Opcode gets just two operands. Example:
    /// RES7(a) for a RegisterA value yields Opcode("RES", BitLiteral(7), a), that is RES 7,A.
    /// </summary>
    public static Opcode RES7(RegisterA registerA) => new("RES", new BitLiteral(7), registerA);
    public static Opcode RES7(RegisterB registerB) => new("RES", new BitLiteral(7), registerB);
    public static Opcode RES7(RegisterC registerC) => new("RES", new BitLiteral(7), registerC);
    public static Opcode RES7(RegisterD registerD) => new("RES", new BitLiteral(7), registerD);
    public static Opcode RES7(RegisterE registerE) => new("RES", new BitLiteral(7), registerE);
    public static Opcode RES7(RegisterH registerH) => new("RES", new BitLiteral(7), registerH);
    /// <summary>
    /// The bit number 7 is fixed by each method rather than taken as an argument, so changing it
    /// means editing the BitLiteral constant in every overload.
    /// </summary>
    public static Opcode RES7(RegisterL registerL) => new("RES", new BitLiteral(7), registerL);
    /// <summary>
    /// Passes the caller's ValueAt&lt;RegisterHL&gt; straight through as the only operand after
    /// BitLiteral(0), giving SET 0,(HL).
    /// </summary>
    public static Opcode SET0(ValueAt<RegisterHL> valueAtRegisterHL) => new("SET", new BitLiteral(0), valueAtRegisterHL);
    /// <summary>
    /// Although the parameter is named valueAtRegisterHL, it is a span. GetValueFromSpan receives
    /// it with that name, and its result is wrapped in ValueAt&lt;RegisterHL&gt;, so this overload
    /// and the previous one build the same operand shape.
    /// </summary>
    public static Opcode SET0(ReadOnlySpan<RegisterHL> valueAtRegisterHL) => new("SET", new BitLiteral(0), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));
    /// <summary>
    /// Indexed form without a target register: only the bit and (IX+d) go to Opcode.
    /// </summary>
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new("SET", new BitLiteral(0), offset);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));
    /// <summary>
    /// From here each IX overload adds a register after the memory operand, in pairs: the ValueAt
    /// form passed through, then the span form wrapped via GetValueFromSpan. Adding a register
    /// means adding both members of the pair so the two calling styles stay in step.
    /// </summary>
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new("SET", new BitLiteral(0), offset, registerA);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new("SET", new BitLiteral(0), offset, registerB);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new("SET", new BitLiteral(0), offset, registerC);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new("SET", new BitLiteral(0), offset, registerD);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new("SET", new BitLiteral(0), offset, registerE);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new("SET", new BitLiteral(0), offset, registerH);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new("SET", new BitLiteral(0), offset, registerL);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    /// <summary>
    /// IY counterpart of the IX forms above. Only the generic argument differs, so the span path
    /// wraps the result in ValueAt&lt;RegisterWithOffset&lt;RegisterIY&gt;&gt; rather than the IX
    /// type.
    /// </summary>
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset) => new("SET", new BitLiteral(0), offset);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new("SET", new BitLiteral(0), offset, registerA);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new("SET", new BitLiteral(0), offset, registerB);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new("SET", new BitLiteral(0), offset, registerC);
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    public static Opcode SET0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new("SET", new BitLiteral(0), offset, registerD);
    /// <summary>
    /// Span form for (IY+d) with D. As in every span overload, the name given to GetValueFromSpan
    /// comes from nameof, so renaming the parameter updates that text too.
    /// </summary>
    public static Opcode SET0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new("SET", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);
}
