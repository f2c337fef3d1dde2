/*
 * Builds assembler syntax-tree nodes for the Z80 rotate instructions RRC, RRCA and RRD and the
 * shift instruction SLA, one static factory overload per operand form. Each method returns a new
 * Ast.Opcode holding the mnemonic text and the operands in the order they are written in source,
 * memory operand first and register second. Because every register is its own type, the C#
 * compiler picks the overload, and a combination with no matching overload is rejected at compile
 * time. Overloads come in pairs: one takes a ready ValueAt memory operand, and its twin takes a
 * ReadOnlySpan that GetValueFromSpan turns into one value before it is wrapped in a ValueAt.
 */
namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// Indexed form (IY+d),D. In standard Z80 semantics the byte at IY plus the displacement is
    /// rotated right circularly, and the result is also copied into D. The caller's ValueAt
    /// instance goes into the node unchanged.
    /// </summary>
    public static Ast.Opcode RRC(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD)
    {
        return new Ast.Opcode("RRC", offset, registerD);
    }

    /// <summary>
    /// Span twin of the (IY+d),D form. GetValueFromSpan reduces the span, such as a one-element
    /// collection expression, to a single RegisterWithOffset, which is then wrapped in a new
    /// ValueAt so the resulting node matches the one the ValueAt overload would build. nameof gives
    /// the parameter's name, so the text stays correct if the parameter is renamed.
    /// </summary>
    public static Ast.Opcode RRC(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD)
    {
        return new Ast.Opcode("RRC", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    }

    /// <summary>
    /// Same indexed-plus-register pattern as the D overloads, with E as the register that receives
    /// the rotated byte.
    /// </summary>
    public static Ast.Opcode RRC(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE)
    {
        return new Ast.Opcode("RRC", offset, registerE);
    }

    public static Ast.Opcode RRC(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE)
    {
        return new Ast.Opcode("RRC", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    }

    /// <summary>
    /// Indexed (IY+d) form that also copies its result into H; the span twin follows below.
    /// </summary>
    public static Ast.Opcode RRC(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH)
    {
        return new Ast.Opcode("RRC", offset, registerH);
    }

    public static Ast.Opcode RRC(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH)
    {
        return new Ast.Opcode("RRC", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    }

    public static Ast.Opcode RRC(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL)
    {
        return new Ast.Opcode("RRC", offset, registerL);
    }

    public static Ast.Opcode RRC(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL)
    {
        return new Ast.Opcode("RRC", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    }

    /// <summary>
    /// Register-only form. RRC rotates the 8-bit register right, and bit 0 goes to both bit 7 and
    /// the carry. For example, 0x01 becomes 0x80 with carry set, and 0x02 becomes 0x01 with carry
    /// clear.
    /// </summary>
    public static Ast.Opcode RRC(RegisterA registerA)
    {
        return new Ast.Opcode("RRC", registerA);
    }

    public static Ast.Opcode RRC(RegisterB registerB)
    {
        return new Ast.Opcode("RRC", registerB);
    }

    public static Ast.Opcode RRC(RegisterC registerC)
    {
        return new Ast.Opcode("RRC", registerC);
    }

    public static Ast.Opcode RRC(RegisterD registerD)
    {
        return new Ast.Opcode("RRC", registerD);
    }

    public static Ast.Opcode RRC(RegisterE registerE)
    {
        return new Ast.Opcode("RRC", registerE);
    }

    public static Ast.Opcode RRC(RegisterH registerH)
    {
        return new Ast.Opcode("RRC", registerH);
    }

    /// <summary>
    /// Last register-only RRC overload. The mnemonic string is identical for all forms, so only the
    /// operand types tell the nodes apart.
    /// </summary>
    public static Ast.Opcode RRC(RegisterL registerL)
    {
        return new Ast.Opcode("RRC", registerL);
    }

    /// <summary>
    /// RRCA takes no operand because it always acts on the accumulator. It is kept as a separate
    /// mnemonic because on the Z80 it differs from RRC A: RRCA leaves the sign, zero and parity
    /// flags unchanged, while RRC A sets them from the result.
    /// </summary>
    public static Ast.Opcode RRCA()
    {
        return new Ast.Opcode("RRCA");
    }

    /// <summary>
    /// RRD has implicit operands. On the Z80 it rotates nibbles between A and the byte at HL, so
    /// the node carries only the mnemonic.
    /// </summary>
    public static Ast.Opcode RRD()
    {
        return new Ast.Opcode("RRD");
    }

    /// <summary>
    /// Memory form (HL). The ValueAt wrapper marks HL as an address, so the node means the byte HL
    /// points to rather than the register pair itself.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<RegisterHL> valueAtRegisterHL)
    {
        return new Ast.Opcode("SLA", valueAtRegisterHL);
    }

    /// <summary>
    /// Span twin of the (HL) form. The single RegisterHL taken from the span is wrapped in a fresh
    /// ValueAt, which gives the same operand shape as the overload above.
    /// </summary>
    public static Ast.Opcode SLA(ReadOnlySpan<RegisterHL> valueAtRegisterHL)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));
    }

    /// <summary>
    /// Indexed form (IX+d) with no second register. SLA shifts the addressed byte left: bit 7 goes
    /// into carry and bit 0 becomes zero. For example, 0x81 becomes 0x02 with carry set.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset)
    {
        return new Ast.Opcode("SLA", offset);
    }

    /// <summary>
    /// Span version of the (IX+d) form. The offset parameter name is passed through nameof in the
    /// same way as in the IY overloads.
    /// </summary>
    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));
    }

    /// <summary>
    /// Two-operand indexed form (IX+d),A. In Z80 syntax the shifted memory byte is also stored into
    /// A. The pairs that follow repeat this pattern for registers B through L.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA)
    {
        return new Ast.Opcode("SLA", offset, registerA);
    }

    /// <summary>
    /// Span twin for (IX+d),A. It differs from its partner only in how the memory operand is built.
    /// </summary>
    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB)
    {
        return new Ast.Opcode("SLA", offset, registerB);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC)
    {
        return new Ast.Opcode("SLA", offset, registerC);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    }

    /// <summary>
    /// (IX+d),D pair. The register argument is placed after the memory operand, in the order the
    /// instruction is written.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterD registerD)
    {
        return new Ast.Opcode("SLA", offset, registerD);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterD registerD)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterE registerE)
    {
        return new Ast.Opcode("SLA", offset, registerE);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterE registerE)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterH registerH)
    {
        return new Ast.Opcode("SLA", offset, registerH);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterH registerH)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    }

    /// <summary>
    /// Final (IX+d) register pair, storing the shifted byte into L as well as memory.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterL registerL)
    {
        return new Ast.Opcode("SLA", offset, registerL);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterL registerL)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    }

    /// <summary>
    /// IY counterpart of the single-operand indexed SLA. IX and IY are separate generic arguments
    /// to RegisterWithOffset, so an IY operand never matches an IX overload.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset)
    {
        return new Ast.Opcode("SLA", offset);
    }

    /// <summary>
    /// Span version for (IY+d). Its wrapping is the same as in the IX version, but with RegisterIY
    /// as the type argument.
    /// </summary>
    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));
    }

    /// <summary>
    /// (IY+d),A pair. It mirrors the IX block one for one, with IY as the base register.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterA registerA)
    {
        return new Ast.Opcode("SLA", offset, registerA);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterA registerA)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterB registerB)
    {
        return new Ast.Opcode("SLA", offset, registerB);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterB registerB)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterC registerC)
    {
        return new Ast.Opcode("SLA", offset, registerC);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterC registerC)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);
    }

    /// <summary>
    /// (IY+d),D pair, structured the same way as the other indexed register pairs.
    /// </summary>
    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD)
    {
        return new Ast.Opcode("SLA", offset, registerD);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE)
    {
        return new Ast.Opcode("SLA", offset, registerE);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH)
    {
        return new Ast.Opcode("SLA", offset, registerH);
    }

    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);
    }

    public static Ast.Opcode SLA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL)
    {
        return new Ast.Opcode("SLA", offset, registerL);
    }

    /// <summary>
    /// Last span-based indexed SLA overload. Like every span overload here, it relies on
    /// GetValueFromSpan to produce one value before the ValueAt is made.
    /// </summary>
    public static Ast.Opcode SLA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL)
    {
        return new Ast.Opcode("SLA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    }

    /// <summary>
    /// Register-only SLA. The register shifts left by one and its old bit 7 lands in carry. For
    /// example, A = 0x40 gives 0x80 with carry clear.
    /// </summary>
    public static Ast.Opcode SLA(RegisterA registerA)
    {
        return new Ast.Opcode("SLA", registerA);
    }

    public static Ast.Opcode SLA(RegisterB registerB)
    {
        return new Ast.Opcode("SLA", registerB);
    }

    public static Ast.Opcode SLA(RegisterC registerC)
    {
        return new Ast.Opcode("SLA", registerC);
    }

    public static Ast.Opcode SLA(RegisterD registerD)
    {
        return new Ast.Opcode("SLA", registerD);
    }

    public static Ast.Opcode SLA(RegisterE registerE)
    {
        return new Ast.Opcode("SLA", registerE);
    }

    /// <summary>
    /// Register-only SLA on H. It builds the same kind of node as the other register forms,
    /// differing only in the operand type.
    /// </summary>
    public static Ast.Opcode SLA(RegisterH registerH)
    {
        return new Ast.Opcode("SLA", registerH);
    }
}
