/*
 * Builds assembler syntax-tree nodes for the Z80 SET instruction with bit number 3 or 4, using one
 * static factory per operand shape. Every method returns a new Opcode with the mnemonic "SET". Its
 * operand list starts with a BitLiteral for the bit, then holds the target, then a trailing
 * register for the indexed three-operand shapes. Nothing here encodes bytes or checks ranges.
 * Memory targets come in two parallel forms: a ValueAt the caller has already built, or a
 * ReadOnlySpan that GetValueFromSpan reduces to one value before it is wrapped in ValueAt. Both
 * forms yield the same operand list.
 */
using TordeBex.OakAsm.Assembly;
using System;
using System.Runtime.CompilerServices;
using Opcode = TordeBex.OakAsm.Ast.Opcode;
using BitLiteral = TordeBex.OakAsm.Ast.Literals.BitLiteral;

namespace TordeBex.OakAsm.Z80
{
    public static partial class Z80Assembly
    {
        #region SET

        /// <summary>
        /// Overload resolution on the register type picks the target. For example, SET3(a) with a
        /// RegisterA value gives the operands [bit 3, a], and the register object goes into the
        /// list as passed.
        /// </summary>
        public static Opcode SET3(RegisterA registerA) => new Opcode("SET", [new BitLiteral(3), registerA]);

        public static Opcode SET3(RegisterB registerB) => new Opcode("SET", [new BitLiteral(3), registerB]);

        public static Opcode SET3(RegisterC registerC) => new Opcode("SET", [new BitLiteral(3), registerC]);

        public static Opcode SET3(RegisterD registerD) => new Opcode("SET", [new BitLiteral(3), registerD]);

        public static Opcode SET3(RegisterE registerE) => new Opcode("SET", [new BitLiteral(3), registerE]);

        public static Opcode SET3(RegisterH registerH) => new Opcode("SET", [new BitLiteral(3), registerH]);

        public static Opcode SET3(RegisterL registerL) => new Opcode("SET", [new BitLiteral(3), registerL]);

        /// <summary>
        /// Taking a ReadOnlySpan lets a caller pass a one-element collection expression, such as
        /// SET3([hl]), which reads like the bracketed memory operand of assembly source.
        /// GetValueFromSpan receives the span and the parameter's name from nameof. It returns the
        /// RegisterHL value that becomes the ValueAt operand.
        /// </summary>
        public static Opcode SET3(ReadOnlySpan<RegisterHL> valueAtRegisterHL) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL)))]);

        /// <summary>
        /// The caller has already wrapped the IX-plus-offset register in ValueAt, so it goes into
        /// the operand list unchanged as the second entry.
        /// </summary>
        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new Opcode("SET", [new BitLiteral(3), offset]);

        /// <summary>
        /// This works like the (HL) span overload, but the element type is
        /// RegisterWithOffset&lt;RegisterIX&gt;. The offset carried by that value stays inside the
        /// wrapped operand and is not read here.
        /// </summary>
        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset)))]);

        /// <summary>
        /// In this three-operand form the list order is bit, then indexed memory operand, then
        /// register. The node therefore mirrors the text order SET 3,(IX+d),A.
        /// </summary>
        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new Opcode("SET", [new BitLiteral(3), offset, registerA]);

        /// <summary>
        /// Elements of the collection expression are evaluated left to right, so GetValueFromSpan
        /// runs before registerA is added. If it throws, no Opcode is created.
        /// </summary>
        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new Opcode("SET", [new BitLiteral(3), offset, registerB]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerB]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new Opcode("SET", [new BitLiteral(3), offset, registerC]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterC registerC) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerC]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new Opcode("SET", [new BitLiteral(3), offset, registerD]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterD registerD) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerD]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new Opcode("SET", [new BitLiteral(3), offset, registerE]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterE registerE) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerE]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new Opcode("SET", [new BitLiteral(3), offset, registerH]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterH registerH) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerH]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new Opcode("SET", [new BitLiteral(3), offset, registerL]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterL registerL) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerL]);

        /// <summary>
        /// The IY overloads repeat the IX set one for one, and only the generic argument of
        /// RegisterWithOffset and ValueAt changes. Any edit to the IX family needs the same edit
        /// here for the two families to keep building matching nodes.
        /// </summary>
        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset) => new Opcode("SET", [new BitLiteral(3), offset]);

        /// <summary>
        /// ValueAt is built with RegisterWithOffset&lt;RegisterIY&gt; as its argument. Passing an
        /// IY span to an IX overload does not compile, because ReadOnlySpan is a struct with no
        /// variance and so does not convert between element types.
        /// </summary>
        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset)))]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new Opcode("SET", [new BitLiteral(3), offset, registerA]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterA registerA) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerA]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new Opcode("SET", [new BitLiteral(3), offset, registerB]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterB registerB) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerB]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new Opcode("SET", [new BitLiteral(3), offset, registerC]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterC registerC) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerC]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new Opcode("SET", [new BitLiteral(3), offset, registerD]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterD registerD) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerD]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new Opcode("SET", [new BitLiteral(3), offset, registerE]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterE registerE) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerE]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new Opcode("SET", [new BitLiteral(3), offset, registerH]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterH registerH) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerH]);

        public static Opcode SET3(ValueAt<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new Opcode("SET", [new BitLiteral(3), offset, registerL]);

        public static Opcode SET3(ReadOnlySpan<RegisterWithOffset<RegisterIY>> offset, RegisterL registerL) => new Opcode("SET", [new BitLiteral(3), new ValueAt<RegisterWithOffset<RegisterIY>>(GetValueFromSpan(offset, nameof(offset))), registerL]);

        /// <summary>
        /// From here the bit literal changes to 4. The operand list is built the same way, so only
        /// the BitLiteral argument tells a SET4 node apart from a SET3 node with the same target.
        /// </summary>
        public static Opcode SET4(ValueAt<RegisterHL> valueAtRegisterHL) => new Opcode("SET", [new BitLiteral(4), valueAtRegisterHL]);

        /// <summary>
        /// Both SET4 (HL) overloads produce [bit 4, ValueAt&lt;RegisterHL&gt;]. This span version
        /// differs only in having GetValueFromSpan extract the register before it is wrapped.
        /// </summary>
        public static Opcode SET4(ReadOnlySpan<RegisterHL> valueAtRegisterHL) => new Opcode("SET", [new BitLiteral(4), new ValueAt<RegisterHL>(GetValueFromSpan(valueAtRegisterHL, nameof(valueAtRegisterHL)))]);

        /// <summary>
        /// This is the ValueAt-wrapped IX form for bit 4. It matches the SET3 version except for
        /// the literal, and it has no trailing register.
        /// </summary>
        public static Opcode SET4(ValueAt<RegisterWithOffset<RegisterIX>> offset) => new Opcode("SET", [new BitLiteral(4), offset]);

        public static Opcode SET4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset) => new Opcode("SET", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset)))]);

        public static Opcode SET4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new Opcode("SET", [new BitLiteral(4), offset, registerA]);

        public static Opcode SET4(ReadOnlySpan<RegisterWithOffset<RegisterIX>> offset, RegisterA registerA) => new Opcode("SET", [new BitLiteral(4), new ValueAt<RegisterWithOffset<RegisterIX>>(GetValueFromSpan(offset, nameof(offset))), registerA]);

        /// <summary>
        /// This shape takes indexed IX memory plus B and gives the operands [bit 4, offset,
        /// registerB]. The offset value is passed through as given, so its displacement is whatever
        /// the caller built into it.
        /// </summary>
        public static Opcode SET4(ValueAt<RegisterWithOffset<RegisterIX>> offset, RegisterB registerB) => new Opcode("SET", [new BitLiteral(4), offset, registerB]);

        #endregion
    }
}
