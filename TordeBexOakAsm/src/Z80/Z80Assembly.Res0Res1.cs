using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Assembly;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// Generates a `RES 0, (offset), E` instruction.
    /// </summary>
    public static Opcode RES0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new Opcode("RES", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    /// <summary>
    /// Generates a `RES 0, (offset), H` instruction.
    /// </summary>
    public static Opcode RES0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Opcode("RES", new BitLiteral(0), offset, registerH);

    /// <summary>
    /// Generates a `RES 0, (offset), H` instruction.
    /// </summary>
    public static Opcode RES0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Opcode("RES", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    /// <summary>
    /// Generates a `RES 0, (offset), L` instruction.
    /// </summary>
    public static Opcode RES0(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Opcode("RES", new BitLiteral(0), offset, registerL);

    /// <summary>
    /// Generates a `RES 0, (offset), L` instruction.
    /// </summary>
    public static Opcode RES0(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Opcode("RES", new BitLiteral(0), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// Generates a `RES 0, A` instruction.
    /// </summary>
    public static Opcode RES0(RegisterA registerA) =>
        new Opcode("RES", new BitLiteral(0), registerA);

    /// <summary>
    /// Generates a `RES 0, B` instruction.
    /// </summary>
    public static Opcode RES0(RegisterB registerB) =>
        new Opcode("RES", new BitLiteral(0), registerB);

    /// <summary>
    /// Generates a `RES 0, C` instruction.
    /// </summary>
    public static Opcode RES0(RegisterC registerC) =>
        new Opcode("RES", new BitLiteral(0), registerC);

    /// <summary>
    /// Generates a `RES 0, D` instruction.
    /// </summary>
    public static Opcode RES0(RegisterD registerD) =>
        new Opcode("RES", new BitLiteral(0), registerD);

    /// <summary>
    /// Generates a `RES 0, E` instruction.
    /// </summary>
    public static Opcode RES0(RegisterE registerE) =>
        new Opcode("RES", new BitLiteral(0), registerE);

    /// <summary>
    /// Generates a `RES 0, H` instruction.
    /// </summary>
    public static Opcode RES0(RegisterH registerH) =>
        new Opcode("RES", new BitLiteral(0), registerH);

    /// <summary>
    /// Generates a `RES 0, L` instruction.
    /// </summary>
    public static Opcode RES0(RegisterL registerL) =>
        new Opcode("RES", new BitLiteral(0), registerL);

    /// <summary>
    /// Generates a `RES 1, (HL)` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterHL> valueAtRegisterHL) =>
        new Opcode("RES", new BitLiteral(1), valueAtRegisterHL);

    /// <summary>
    /// Generates a `RES 1, (HL)` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    /// <summary>
    /// Generates a `RES 1, (offset)` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset) =>
        new Opcode("RES", new BitLiteral(1), offset);

    /// <summary>
    /// Generates a `RES 1, (offset)` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Generates a `RES 1, (offset), A` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Opcode("RES", new BitLiteral(1), offset, registerA);

    /// <summary>
    /// Generates a `RES 1, (offset), A` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    /// <summary>
    /// Generates a `RES 1, (offset), B` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Opcode("RES", new BitLiteral(1), offset, registerB);

    /// <summary>
    /// Generates a `RES 1, (offset), B` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    /// <summary>
    /// Generates a `RES 1, (offset), C` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Opcode("RES", new BitLiteral(1), offset, registerC);

    /// <summary>
    /// Generates a `RES 1, (offset), C` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    /// <summary>
    /// Generates a `RES 1, (offset), D` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Opcode("RES", new BitLiteral(1), offset, registerD);

    /// <summary>
    /// Generates a `RES 1, (offset), D` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    /// <summary>
    /// Generates a `RES 1, (offset), E` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new Opcode("RES", new BitLiteral(1), offset, registerE);

    /// <summary>
    /// Generates a `RES 1, (offset), E` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    /// <summary>
    /// Generates a `RES 1, (offset), H` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new Opcode("RES", new BitLiteral(1), offset, registerH);

    /// <summary>
    /// Generates a `RES 1, (offset), H` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    /// <summary>
    /// Generates a `RES 1, (offset), L` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new Opcode("RES", new BitLiteral(1), offset, registerL);

    /// <summary>
    /// Generates a `RES 1, (offset), L` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// Generates a `RES 1, (offset)` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset) =>
        new Opcode("RES", new BitLiteral(1), offset);

    /// <summary>
    /// Generates a `RES 1, (offset)` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Generates a `RES 1, (offset), A` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new Opcode("RES", new BitLiteral(1), offset, registerA);

    /// <summary>
    /// Generates a `RES 1, (offset), A` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    /// <summary>
    /// Generates a `RES 1, (offset), B` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new Opcode("RES", new BitLiteral(1), offset, registerB);

    /// <summary>
    /// Generates a `RES 1, (offset), B` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    /// <summary>
    /// Generates a `RES 1, (offset), C` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new Opcode("RES", new BitLiteral(1), offset, registerC);

    /// <summary>
    /// Generates a `RES 1, (offset), C` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    /// <summary>
    /// Generates a `RES 1, (offset), D` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new Opcode("RES", new BitLiteral(1), offset, registerD);

    /// <summary>
    /// Generates a `RES 1, (offset), D` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    /// <summary>
    /// Generates a `RES 1, (offset), E` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new Opcode("RES", new BitLiteral(1), offset, registerE);

    /// <summary>
    /// Generates a `RES 1, (offset), E` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    /// <summary>
    /// Generates a `RES 1, (offset), H` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Opcode("RES", new BitLiteral(1), offset, registerH);

    /// <summary>
    /// Generates a `RES 1, (offset), H` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    /// <summary>
    /// Generates a `RES 1, (offset), L` instruction.
    /// </summary>
    public static Opcode RES1(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Opcode("RES", new BitLiteral(1), offset, registerL);

    /// <summary>
    /// Generates a `RES 1, (offset), L` instruction.
    /// </summary>
    public static Opcode RES1(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Opcode("RES", new BitLiteral(1), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// Generates a `RES 1, A` instruction.
    /// </summary>
    public static Opcode RES1(RegisterA registerA) =>
        new Opcode("RES", new BitLiteral(1), registerA);
}
