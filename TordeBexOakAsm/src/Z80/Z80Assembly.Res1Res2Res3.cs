/*
 * Builds Z80 RES (reset bit) opcodes for bits 1, 2 and 3 as fixed-bit shorthand methods on the
 * partial static class Z80Assembly. Every method creates a BitLiteral holding its bit number and
 * forwards it, with the operand, to a general RES overload, which produces the Opcode. Operands
 * are a single register, the byte addressed by HL, or the byte at IX or IY plus an offset,
 * optionally followed by a register. Each memory-operand form has a twin taking a ReadOnlySpan,
 * which GetValueFromSpan reduces to one value before it is wrapped in ValueAt. The methods keep no
 * state, so they can be called in any order.
 */
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// The bit number comes from the method name. RES1(B) passes BitLiteral(1) and B straight
    /// through, so it returns exactly what RES(new BitLiteral(1), B) returns.
    /// </summary>
    public static Opcode RES1(RegisterB registerB) => RES(new BitLiteral(1), registerB);

    public static Opcode RES1(RegisterC registerC) => RES(new BitLiteral(1), registerC);

    public static Opcode RES1(RegisterD registerD) => RES(new BitLiteral(1), registerD);

    public static Opcode RES1(RegisterE registerE) => RES(new BitLiteral(1), registerE);

    public static Opcode RES1(RegisterH registerH) => RES(new BitLiteral(1), registerH);

    public static Opcode RES1(RegisterL registerL) => RES(new BitLiteral(1), registerL);
    
    /// <summary>
    /// Memory form for bit 2: the operand is the byte addressed by HL, already wrapped in ValueAt,
    /// and it is handed to RES unchanged.
    /// </summary>
    public static Opcode RES2(ValueAt<RegisterHL> valueAtRegisterHL) => RES(new BitLiteral(2), valueAtRegisterHL);
    
    /// <summary>
    /// Span twin of the overload above. Because the parameter is a ReadOnlySpan, a collection
    /// expression such as [HL] binds here, so call sites can use bracketed assembler-style
    /// notation. GetValueFromSpan receives the span and the parameter's name through nameof. Its
    /// result is rewrapped as ValueAt&lt;RegisterHL&gt;, so both overloads end in the same RES
    /// call.
    /// </summary>
    public static Opcode RES2(ReadOnlySpan<RegisterHL> valueAtRegisterHL) => RES(new BitLiteral(2), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    /// <summary>
    /// IX-indexed form: RegisterWithOffset&lt;RegisterIX&gt; carries the index register and its
    /// displacement, and ValueAt marks it as the memory byte at that address.
    /// </summary>
    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset) => RES(new BitLiteral(2), offset);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Overloads with a trailing register pass it to a three-argument RES. On the Z80 this is the
    /// undocumented indexed form, which clears the bit in memory and also copies the result into
    /// that register. The ValueAt and span pair is repeated below for A, B, C, D, E, H and L.
    /// </summary>
    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => RES(new BitLiteral(2), offset, registerA);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => RES(new BitLiteral(2), offset, registerB);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => RES(new BitLiteral(2), offset, registerC);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => RES(new BitLiteral(2), offset, registerD);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => RES(new BitLiteral(2), offset, registerE);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => RES(new BitLiteral(2), offset, registerH);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => RES(new BitLiteral(2), offset, registerL);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// The IY overloads mirror the IX block above one for one and differ only in the index register
    /// type argument. Edits to one block should be repeated here so the two sets stay matched.
    /// </summary>
    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset) => RES(new BitLiteral(2), offset);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => RES(new BitLiteral(2), offset, registerA);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => RES(new BitLiteral(2), offset, registerB);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => RES(new BitLiteral(2), offset, registerC);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => RES(new BitLiteral(2), offset, registerD);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => RES(new BitLiteral(2), offset, registerE);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => RES(new BitLiteral(2), offset, registerH);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    public static Opcode RES2(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => RES(new BitLiteral(2), offset, registerL);

    public static Opcode RES2(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => RES(new BitLiteral(2), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// Plain register forms for bit 2, covering A, B, C, D, E, H and L. They have no span twin
    /// because no memory operand is involved.
    /// </summary>
    public static Opcode RES2(RegisterA registerA) => RES(new BitLiteral(2), registerA);

    public static Opcode RES2(RegisterB registerB) => RES(new BitLiteral(2), registerB);

    public static Opcode RES2(RegisterC registerC) => RES(new BitLiteral(2), registerC);

    public static Opcode RES2(RegisterD registerD) => RES(new BitLiteral(2), registerD);

    public static Opcode RES2(RegisterE registerE) => RES(new BitLiteral(2), registerE);

    public static Opcode RES2(RegisterH registerH) => RES(new BitLiteral(2), registerH);

    public static Opcode RES2(RegisterL registerL) => RES(new BitLiteral(2), registerL);
    
    /// <summary>
    /// Bit 3 repeats the same pattern, starting with the HL memory operand and its span twin.
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterHL> valueAtRegisterHL) => RES(new BitLiteral(3), valueAtRegisterHL);

    public static Opcode RES3(ReadOnlySpan<RegisterHL> valueAtRegisterHL) => RES(new BitLiteral(3), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    /// <summary>
    /// IX-indexed bit 3 without a copy register. As in every method here, a fresh BitLiteral is
    /// created on each call and nothing is cached between calls.
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset) => RES(new BitLiteral(3), offset);
}
