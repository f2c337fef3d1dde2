// ReSharper disable StringLiteralTypo

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// Builds SET for bit 1 with the IY-plus-offset memory operand followed by register L, so the
    /// Opcode carries three operands in this order: the bit literal, the memory reference, then the
    /// register. The span goes to GetValueFromSpan along with the parameter name "offset". Its
    /// result is wrapped in ValueAt, giving the same operand type a ValueAt overload would pass in
    /// directly.
    /// </summary>
    public static Ast.Opcode SET1(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => 
        new("SET", new Ast.Literals.BitLiteral(1), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);
    
    /// <summary>
    /// This is the register-only form for bit 1: the Opcode gets just the bit literal and register
    /// A. The overloads that follow repeat this shape for B, C, D, E, H and L, and overload
    /// resolution on the register type picks which one is called.
    /// </summary>
    public static Ast.Opcode SET1(RegisterA registerA) => 
        new("SET", new Ast.Literals.BitLiteral(1), registerA);
    
    public static Ast.Opcode SET1(RegisterB registerB) => 
        new("SET", new Ast.Literals.BitLiteral(1), registerB);
    
    public static Ast.Opcode SET1(RegisterC registerC) => 
        new("SET", new Ast.Literals.BitLiteral(1), registerC);
    
    public static Ast.Opcode SET1(RegisterD registerD) => 
        new("SET", new Ast.Literals.BitLiteral(1), registerD);
    
    public static Ast.Opcode SET1(RegisterE registerE) => 
        new("SET", new Ast.Literals.BitLiteral(1), registerE);
    
    public static Ast.Opcode SET1(RegisterH registerH) => 
        new("SET", new Ast.Literals.BitLiteral(1), registerH);
    
    /// <summary>
    /// Register L closes the bit-1 register forms, and the bit number comes only from the literal 1
    /// handed to BitLiteral, not from the method name.
    /// </summary>
    public static Ast.Opcode SET1(RegisterL registerL) => 
        new("SET", new Ast.Literals.BitLiteral(1), registerL);
    
    /// <summary>
    /// Sets bit 2 in the byte addressed by HL; the caller's ValueAt is passed through unchanged as
    /// the second operand.
    /// </summary>
    public static Ast.Opcode SET2(Assembly.ValueAt<RegisterHL> valueAtRegisterHL) => 
        new("SET", new Ast.Literals.BitLiteral(2), valueAtRegisterHL);
    
    /// <summary>
    /// Span form of the previous overload. GetValueFromSpan receives the span and the name
    /// "valueAtRegisterHL", and its result is wrapped in ValueAt&lt;RegisterHL&gt;. Both overloads
    /// therefore produce an Opcode with the same operand type, however the call was written.
    /// </summary>
    public static Ast.Opcode SET2(System.ReadOnlySpan<RegisterHL> valueAtRegisterHL) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    /// <summary>
    /// Indexed form with IX and an offset and no destination register, so only two operands follow
    /// the mnemonic: the bit and the memory reference.
    /// </summary>
    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset);

    /// <summary>
    /// Span twin of the IX form without a register; the span is converted and wrapped exactly as in
    /// the HL span overload, with "offset" as the name passed along.
    /// </summary>
    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Indexed form that also names a register, giving three operands after the mnemonic. In the
    /// Z80 instruction set this variant sets the bit in memory and also copies the resulting byte
    /// into the register. The pairs down to register L repeat this pattern, each ValueAt overload
    /// directly followed by its span twin.
    /// </summary>
    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerA);

    /// <summary>
    /// Span twin of the A-register form. The span is converted as in the other span overloads, and
    /// the register stays as the last operand.
    /// </summary>
    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerB);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerC);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerD);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerE);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerH);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    /// <summary>
    /// Last IX pair, for register L; its operand order of bit, memory reference, then register
    /// matches the A through H pairs above.
    /// </summary>
    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerL);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// The IY group mirrors the IX group operand for operand. Only the generic argument of
    /// RegisterWithOffset differs, and that type is the only thing in the Opcode built here that
    /// tells IY apart from IX.
    /// </summary>
    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset);

    /// <summary>
    /// Span form for IY without a register; it is wrapped in
    /// ValueAt&lt;RegisterWithOffset&lt;RegisterIY&gt;&gt; so it matches the overload just above.
    /// </summary>
    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// IY with register A is the first of seven IY register pairs, following the same
    /// ValueAt-then-span ordering as the IX pairs.
    /// </summary>
    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerA);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerB);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerC);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerD);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerE);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerH);

    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    public static Ast.Opcode SET2(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => 
        new("SET", new Ast.Literals.BitLiteral(2), offset, registerL);

    /// <summary>
    /// Final IY span overload for register L. Like every span overload here, it calls
    /// GetValueFromSpan before building the Opcode, so whatever that helper does with its input
    /// happens during this call, not later.
    /// </summary>
    public static Ast.Opcode SET2(System.ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => 
        new("SET", new Ast.Literals.BitLiteral(2), new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// These are the plain register forms for bit 2. As with bit 1, only the bit literal and the
    /// register are passed, with no memory operand.
    /// </summary>
    public static Ast.Opcode SET2(RegisterA registerA) => 
        new("SET", new Ast.Literals.BitLiteral(2), registerA);
    
    public static Ast.Opcode SET2(RegisterB registerB) => 
        new("SET", new Ast.Literals.BitLiteral(2), registerB);
    
    public static Ast.Opcode SET2(RegisterC registerC) => 
        new("SET", new Ast.Literals.BitLiteral(2), registerC);
    
    public static Ast.Opcode SET2(RegisterD registerD) => 
        new("SET", new Ast.Literals.BitLiteral(2), registerD);
    
    public static Ast.Opcode SET2(RegisterE registerE) => 
        new("SET", new Ast.Literals.BitLiteral(2), registerE);
    
    public static Ast.Opcode SET2(RegisterH registerH) => 
        new("SET", new Ast.Literals.BitLiteral(2), registerH);
    
    /// <summary>
    /// Register L completes the seven plain registers A, B, C, D, E, H and L for bit 2.
    /// </summary>
    public static Ast.Opcode SET2(RegisterL registerL) => 
        new("SET", new Ast.Literals.BitLiteral(2), registerL);
    
    /// <summary>
    /// Bit 3 starts with the HL memory form. The bit number comes solely from the literal 3 passed
    /// to BitLiteral, so a copied method whose literal is left unchanged would encode the wrong bit
    /// even though its name looks right.
    /// </summary>
    public static Ast.Opcode SET3(Assembly.ValueAt<RegisterHL> valueAtRegisterHL) => 
        new("SET", new Ast.Literals.BitLiteral(3), valueAtRegisterHL);
}
