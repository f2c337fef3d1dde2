/*
 * Builds Z80 RES instruction nodes that clear bit 6 or bit 7 of a register or memory operand. Each
 * method returns an Opcode with mnemonic "RES" whose operand list always starts with a BitLiteral
 * for the bit number. A memory operand comes either as a ready ValueAt wrapper or as a
 * ReadOnlySpan; the span is reduced to one value by GetValueFromSpan and then wrapped in ValueAt,
 * so both call styles give the same operand shape. An optional 8-bit register operand always
 * follows the memory operand. The methods keep no shared state, so they can be called in any
 * order.
 */
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// The indexed memory operand is used exactly as given and goes straight after the bit literal.
    /// With a register added, the operands are in the order bit, memory, register.
    /// </summary>
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset)
    {
        return new Opcode("RES", [new BitLiteral(6), offset]);
    }
    
    /// <summary>
    /// Because this is a params span, a caller can write the operand as a collection expression,
    /// such as RES6([x]) where x is an IY-with-offset value, so it reads like the bracketed
    /// assembler form. GetValueFromSpan takes the value out of the span and also gets the parameter
    /// name. The result is wrapped in ValueAt, so the operand list matches the overload above.
    /// </summary>
    public static Opcode RES6(params ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset)))]);
    }

    /// <summary>
    /// Three-operand form. The register is appended after the memory operand, so the list is
    /// BitLiteral(6), the IY-indexed memory value, then A.
    /// </summary>
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA)
    {
        return new Opcode("RES", [new BitLiteral(6), offset, registerA]);
    }
    
    /// <summary>
    /// This span parameter is not params because in C# a params parameter must come last. A caller
    /// can still pass a collection expression such as [x] first and the register second. The span
    /// is unwrapped exactly as in the one-argument overload.
    /// </summary>
    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA]);
    }
    
    /// <summary>
    /// The same pairing of a direct form and a span form repeats for B, C, D, E, H and L. Only the
    /// register type and the last operand change.
    /// </summary>
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB)
    {
        return new Opcode("RES", [new BitLiteral(6), offset, registerB]);
    }
    
    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB]);
    }
    
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC)
    {
        return new Opcode("RES", [new BitLiteral(6), offset, registerC]);
    }
    
    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC]);
    }
    
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD)
    {
        return new Opcode("RES", [new BitLiteral(6), offset, registerD]);
    }
    
    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD]);
    }
    
    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE)
    {
        return new Opcode("RES", [new BitLiteral(6), offset, registerE]);
    }
    
    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE]);
    }

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH)
    {
        return new Opcode("RES", [new BitLiteral(6), offset, registerH]);
    }

    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH]);
    }

    public static Opcode RES6(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL)
    {
        return new Opcode("RES", [new BitLiteral(6), offset, registerL]);
    }
    
    public static Opcode RES6(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL)
    {
        return new Opcode("RES", [new BitLiteral(6), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL]);
    }

    /// <summary>
    /// Register-only forms have just two operands, the bit literal and the register, with no memory
    /// operand. Overload resolution picks the method from the register's static type, so each 8-bit
    /// register needs its own method.
    /// </summary>
    public static Opcode RES6(RegisterA registerA)
    {
        return new Opcode("RES", [new BitLiteral(6), registerA]);
    }

    public static Opcode RES6(RegisterB registerB)
    {
        return new Opcode("RES", [new BitLiteral(6), registerB]);
    }

    public static Opcode RES6(RegisterC registerC)
    {
        return new Opcode("RES", [new BitLiteral(6), registerC]);
    }

    public static Opcode RES6(RegisterD registerD)
    {
        return new Opcode("RES", [new BitLiteral(6), registerD]);
    }

    public static Opcode RES6(RegisterE registerE)
    {
        return new Opcode("RES", [new BitLiteral(6), registerE]);
    }

    public static Opcode RES6(RegisterH registerH)
    {
        return new Opcode("RES", [new BitLiteral(6), registerH]);
    }

    public static Opcode RES6(RegisterL registerL)
    {
        return new Opcode("RES", [new BitLiteral(6), registerL]);
    }

    /// <summary>
    /// Bit 7 adds the HL-indirect form, which the RES6 overloads here lack. The
    /// ValueAt&lt;RegisterHL&gt; is passed through unchanged as the second operand.
    /// </summary>
    public static Opcode RES7(ValueAt<RegisterHL> valueAtRegisterHL)
    {
        return new Opcode("RES", [new BitLiteral(7), valueAtRegisterHL]);
    }
    
    /// <summary>
    /// Collection-expression form of the HL-indirect operand, for example RES7([hl]). The single HL
    /// value taken from the span is rewrapped as ValueAt&lt;RegisterHL&gt;, so the Opcode is the
    /// same as when a ValueAt is passed directly.
    /// </summary>
    public static Opcode RES7(params ReadOnlySpan<RegisterHL> valueAtRegisterHL)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL)))]);
    }
    
    /// <summary>
    /// The IX-indexed group follows the same layout as the IY group for bit 6. Only RegisterIX as
    /// the type argument and BitLiteral(7) differ.
    /// </summary>
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset)
    {
        return new Opcode("RES", [new BitLiteral(7), offset]);
    }
    
    /// <summary>
    /// Here the span holds RegisterWithOffset&lt;RegisterIX&gt; values. Because the element type
    /// differs, overload resolution can tell this method apart from the IY span overloads.
    /// </summary>
    public static Opcode RES7(params ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset)))]);
    }
    
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerA]);
    }
    
    /// <summary>
    /// Same unwrap-then-append order as the IY variant. The wrapped memory operand is second and
    /// register A is third.
    /// </summary>
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA]);
    }
    
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerB]);
    }
    
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB]);
    }
    
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerC]);
    }
    
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC]);
    }

    /// <summary>
    /// The remaining IX register variants differ only in the register type in the third position.
    /// </summary>
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerD]);
    }

    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD]);
    }

    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerE]);
    }

    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE]);
    }

    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerH]);
    }

    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH]);
    }
    
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerL]);
    }
    
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL]);
    }
    
    /// <summary>
    /// The IY-indexed group for bit 7 matches the RES6 IY overloads at the top except for
    /// BitLiteral(7). A change to the operand layout therefore has to be made in both groups to
    /// keep them in step.
    /// </summary>
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset)
    {
        return new Opcode("RES", [new BitLiteral(7), offset]);
    }
    
    /// <summary>
    /// Collection-expression entry for IY with bit 7. It shares the unwrap step with every other
    /// span overload here, so how GetValueFromSpan treats the span decides what all of them accept.
    /// </summary>
    public static Opcode RES7(params ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset)))]);
    }
    
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerA]);
    }
    
    public static Opcode RES7(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA)
    {
        return new Opcode("RES", [new BitLiteral(7), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA]);
    }
    
    /// <summary>
    /// Last overload of the partial class part: bit 7, the IY-indexed memory operand, then register
    /// B, built in the same operand order as the other three-operand forms.
    /// </summary>
    public static Opcode RES7(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB)
    {
        return new Opcode("RES", [new BitLiteral(7), offset, registerB]);
    }
}
