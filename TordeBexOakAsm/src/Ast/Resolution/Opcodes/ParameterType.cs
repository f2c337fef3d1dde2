/*
 * Lists the operand types an opcode parameter can take. The members are alphabetical and their
 * implicit values start at 0.
 */
using JetBrains.Annotations;

namespace TordeBex.OakAsm.Ast.Resolution.Opcodes;

[UsedImplicitly]
public enum ParameterType
{
    Bit,
    Byte,
    Condition,
    ConstantByte,
    Offset,
    Port,
    PortInRegister,
    Register,
    ValueAt,
    ValueAtRegister,
    ValueAtRegisterWithOffset,
    Word
}
