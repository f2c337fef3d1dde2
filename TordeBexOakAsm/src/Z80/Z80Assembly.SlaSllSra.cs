/*
 * Builds assembler syntax-tree nodes for the Z80 shift instructions. Each static method wraps its
 * operands, in parameter order, in a new Ast.Opcode tagged with the mnemonic text "SLA", "SLL" or
 * "SRA". No method encodes bytes or checks operands beyond what the parameter types allow, so the
 * overload set alone decides which operand combinations a caller can write. Memory-operand
 * overloads come in pairs: one takes a ready Assembly.ValueAt, and the other takes a ReadOnlySpan
 * that GetValueFromSpan reduces to one value before it is wrapped in ValueAt, so both give the
 * same node shape. The methods share no state and can be called in any order.
 */
namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    /// <summary>
    /// Register form of SLA. The node's text comes from the string literal here, not from the
    /// method name, so a mistyped literal would go unnoticed by the compiler.
    /// </summary>
    public static Ast.Opcode SLA(RegisterL registerL) =>
        new Ast.Opcode("SLA", registerL);

    /// <summary>
    /// Memory form through HL. The caller supplies the ValueAt wrapper, so the operand is stored
    /// exactly as given, with no span handling.
    /// </summary>
    public static Ast.Opcode SLL(Assembly.ValueAt<RegisterHL> valueAtRegisterHL) =>
        new Ast.Opcode("SLL", valueAtRegisterHL);

    /// <summary>
    /// Span twin of the (HL) form. The span goes to GetValueFromSpan along with
    /// nameof(valueAtRegisterHL), so the helper gets the parameter name as a string it can use when
    /// it refers to the argument. The value it returns is wrapped in a new ValueAt, which gives the
    /// same node as the overload above. A span parameter lets a caller pass a bracketed collection
    /// expression, which looks like assembly memory notation.
    /// </summary>
    public static Ast.Opcode SLL(ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    /// <summary>
    /// Indexed form: RegisterWithOffset carries IX together with its displacement, and ValueAt
    /// marks the pair as a memory operand.
    /// </summary>
    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset) =>
        new Ast.Opcode("SLL", offset);

    /// <summary>
    /// Same span-to-ValueAt path as the (HL) twin, with nameof(offset) as the name passed along.
    /// </summary>
    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Two-operand indexed forms put the memory operand first and an 8-bit register second,
    /// matching the Z80 variant that also copies the shifted result into that register. There is
    /// one ValueAt/span pair for each of A, B, C, D, E, H and L.
    /// </summary>
    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Ast.Opcode("SLL", offset, registerA);

    /// <summary>
    /// Only the memory operand goes through GetValueFromSpan; the register object is passed to the
    /// node unchanged.
    /// </summary>
    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Ast.Opcode("SLL", offset, registerB);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Ast.Opcode("SLL", offset, registerC);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Ast.Opcode("SLL", offset, registerD);

    /// <summary>
    /// Like every pair in this group, the span overload differs from its ValueAt partner only in
    /// how the first operand is built.
    /// </summary>
    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new Ast.Opcode("SLL", offset, registerE);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new Ast.Opcode("SLL", offset, registerH);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new Ast.Opcode("SLL", offset, registerL);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// IY versions of the indexed overloads. They differ from the IX set only in the type argument
    /// of RegisterWithOffset, so the compiler chooses between IX and IY from the argument's type.
    /// </summary>
    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset) =>
        new Ast.Opcode("SLL", offset);

    /// <summary>
    /// Same GetValueFromSpan call and parameter name as the IX span overload; only the wrapped type
    /// changes.
    /// </summary>
    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))));

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new Ast.Opcode("SLL", offset, registerA);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new Ast.Opcode("SLL", offset, registerB);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new Ast.Opcode("SLL", offset, registerC);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new Ast.Opcode("SLL", offset, registerD);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new Ast.Opcode("SLL", offset, registerE);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Ast.Opcode("SLL", offset, registerH);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH);

    public static Ast.Opcode SLL(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Ast.Opcode("SLL", offset, registerL);

    public static Ast.Opcode SLL(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) =>
        new Ast.Opcode("SLL", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL);

    /// <summary>
    /// Plain register forms of SLL. Each 8-bit register has its own parameter type, so the register
    /// in the node is fixed by which overload the compiler selects.
    /// </summary>
    public static Ast.Opcode SLL(RegisterA registerA) =>
        new Ast.Opcode("SLL", registerA);

    public static Ast.Opcode SLL(RegisterB registerB) =>
        new Ast.Opcode("SLL", registerB);

    public static Ast.Opcode SLL(RegisterC registerC) =>
        new Ast.Opcode("SLL", registerC);

    public static Ast.Opcode SLL(RegisterD registerD) =>
        new Ast.Opcode("SLL", registerD);

    public static Ast.Opcode SLL(RegisterE registerE) =>
        new Ast.Opcode("SLL", registerE);

    public static Ast.Opcode SLL(RegisterH registerH) =>
        new Ast.Opcode("SLL", registerH);

    public static Ast.Opcode SLL(RegisterL registerL) =>
        new Ast.Opcode("SLL", registerL);

    /// <summary>
    /// SRA repeats the SLL overload pattern, and only the mnemonic literal tells the two groups'
    /// nodes apart. An overload copied from one group to the other must have that literal changed,
    /// or it silently builds the wrong instruction.
    /// </summary>
    public static Ast.Opcode SRA(Assembly.ValueAt<RegisterHL> valueAtRegisterHL) =>
        new Ast.Opcode("SRA", valueAtRegisterHL);

    /// <summary>
    /// The span is reduced and wrapped exactly as in the SLL (HL) twin, with
    /// nameof(valueAtRegisterHL) passed as the name.
    /// </summary>
    public static Ast.Opcode SRA(ReadOnlySpan<RegisterHL> valueAtRegisterHL) =>
        new Ast.Opcode("SRA", new Assembly.ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL))));

    public static Ast.Opcode SRA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset) =>
        new Ast.Opcode("SRA", offset);

    /// <summary>
    /// IX span form of SRA. It takes the same path as its SLL counterpart: GetValueFromSpan with
    /// nameof(offset), then a new ValueAt around the result.
    /// </summary>
    public static Ast.Opcode SRA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset) =>
        new Ast.Opcode("SRA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))));

    /// <summary>
    /// Two-operand SRA forms keep the memory operand first and the register second, the same order
    /// as the SLL group.
    /// </summary>
    public static Ast.Opcode SRA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Ast.Opcode("SRA", offset, registerA);

    public static Ast.Opcode SRA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) =>
        new Ast.Opcode("SRA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA);

    public static Ast.Opcode SRA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Ast.Opcode("SRA", offset, registerB);

    public static Ast.Opcode SRA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) =>
        new Ast.Opcode("SRA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB);

    public static Ast.Opcode SRA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Ast.Opcode("SRA", offset, registerC);

    public static Ast.Opcode SRA(ReadOnlySpan<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) =>
        new Ast.Opcode("SRA", new Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC);

    /// <summary>
    /// Last of the IX register pairs here, for D. It follows the same pattern: the ValueAt overload
    /// stores the operand directly, and its span partner builds the ValueAt first.
    /// </summary>
    public static Ast.Opcode SRA(Assembly.ValueAt<Assembly.RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) =>
        new Ast.Opcode("SRA", offset, registerD);
}
