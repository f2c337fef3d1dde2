using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed partial class IN
{
    /// <summary>
    /// IN A,(n) has a byte inside its port operand; IN r,(C) has the register C there.
    /// </summary>
    private static void Execute_Register(Z80Emulator emulator, Opcode opcode, Register register)
    {
        if (opcode.Children.UnsafeGet(1).Children.UnsafeFirst is ByteLiteral port)
        {
            Execute_A_Byte(emulator, port);
        }
        else
        {
            Execute_Register_C(emulator, register);
        }
    }
}
