using System;
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// RES 3, B
    /// </summary>
    public static Opcode RES3(RegisterB registerB) =>
        new("RES", new BitLiteral(3), registerB);

    /// <summary>
    /// RES 3, (IX+d)
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")));

    /// <summary>
    /// RES 3, (IX+d), B
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RES", new BitLiteral(3), offset, registerB);

    /// <summary>
    /// RES 3, (IX+d), B
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerB);

    /// <summary>
    /// RES 3, (IY+d)
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset) =>
        new("RES", new BitLiteral(3), offset);

    /// <summary>
    /// RES 3, (IY+d)
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")));

    /// <summary>
    /// RES 3, (IY+d), B
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RES", new BitLiteral(3), offset, registerB);

    /// <summary>
    /// RES 3, (IY+d), B
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerB);

    /// <summary>
    /// RES 3, A
    /// </summary>
    public static Opcode RES3(RegisterA registerA) =>
        new("RES", new BitLiteral(3), registerA);

    /// <summary>
    /// RES 3, (IX+d), A
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RES", new BitLiteral(3), offset, registerA);

    /// <summary>
    /// RES 3, (IX+d), A
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerA);

    /// <summary>
    /// RES 3, (IY+d), A
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RES", new BitLiteral(3), offset, registerA);

    /// <summary>
    /// RES 3, (IY+d), A
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerA);

    /// <summary>
    /// RES 3, C
    /// </summary>
    public static Opcode RES3(RegisterC registerC) =>
        new("RES", new BitLiteral(3), registerC);

    /// <summary>
    /// RES 3, (IX+d), C
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new("RES", new BitLiteral(3), offset, registerC);

    /// <summary>
    /// RES 3, (IX+d), C
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerC);

    /// <summary>
    /// RES 3, (IY+d), C
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RES", new BitLiteral(3), offset, registerC);

    /// <summary>
    /// RES 3, (IY+d), C
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerC);

    /// <summary>
    /// RES 3, D
    /// </summary>
    public static Opcode RES3(RegisterD registerD) =>
        new("RES", new BitLiteral(3), registerD);

    /// <summary>
    /// RES 3, (IX+d), D
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new("RES", new BitLiteral(3), offset, registerD);

    /// <summary>
    /// RES 3, (IX+d), D
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerD);

    /// <summary>
    /// RES 3, (IY+d), D
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new("RES", new BitLiteral(3), offset, registerD);

    /// <summary>
    /// RES 3, (IY+d), D
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerD);

    /// <summary>
    /// RES 3, E
    /// </summary>
    public static Opcode RES3(RegisterE registerE) =>
        new("RES", new BitLiteral(3), registerE);

    /// <summary>
    /// RES 3, (IX+d), E
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new("RES", new BitLiteral(3), offset, registerE);

    /// <summary>
    /// RES 3, (IX+d), E
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerE);

    /// <summary>
    /// RES 3, (IY+d), E
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new("RES", new BitLiteral(3), offset, registerE);

    /// <summary>
    /// RES 3, (IY+d), E
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerE);

    /// <summary>
    /// RES 3, H
    /// </summary>
    public static Opcode RES3(RegisterH registerH) =>
        new("RES", new BitLiteral(3), registerH);

    /// <summary>
    /// RES 3, (IX+d), H
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new("RES", new BitLiteral(3), offset, registerH);

    /// <summary>
    /// RES 3, (IX+d), H
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerH);

    /// <summary>
    /// RES 3, (IY+d), H
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new("RES", new BitLiteral(3), offset, registerH);

    /// <summary>
    /// RES 3, (IY+d), H
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerH);

    /// <summary>
    /// RES 3, L
    /// </summary>
    public static Opcode RES3(RegisterL registerL) =>
        new("RES", new BitLiteral(3), registerL);

    /// <summary>
    /// RES 3, (IX+d), L
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RES", new BitLiteral(3), offset, registerL);

    /// <summary>
    /// RES 3, (IX+d), L
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerL);

    /// <summary>
    /// RES 3, (IY+d), L
    /// </summary>
    public static Opcode RES3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new("RES", new BitLiteral(3), offset, registerL);

    /// <summary>
    /// RES 3, (IY+d), L
    /// </summary>
    public static Opcode RES3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new("RES", new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, "offset")), registerL);

    /// <summary>
    /// RES 4, (HL)
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterHL> valueAtRegisterHL) =>
        new("RES", new BitLiteral(4), valueAtRegisterHL);

    /// <summary>
    /// RES 4, (HL)
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new("RES", new BitLiteral(4), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, "valueAtRegisterHL")));

    /// <summary>
    /// RES 4, (IX+d)
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset) =>
        new("RES", new BitLiteral(4), offset);

    /// <summary>
    /// RES 4, (IX+d)
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) =>
        new("RES", new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")));

    /// <summary>
    /// RES 4, (IX+d), A
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RES", new BitLiteral(4), offset, registerA);

    /// <summary>
    /// RES 4, (IX+d), A
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new("RES", new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerA);

    /// <summary>
    /// RES 4, (IX+d), B
    /// </summary>
    public static Opcode RES4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RES", new BitLiteral(4), offset, registerB);

    /// <summary>
    /// RES 4, (IX+d), B
    /// </summary>
    public static Opcode RES4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new("RES", new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, "offset")), registerB);
}
