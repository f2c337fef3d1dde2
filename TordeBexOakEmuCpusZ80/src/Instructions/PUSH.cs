/*
 * Reads the register pair named by the operand and pushes its value through the emulator's stack.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class PUSH : Z80Instruction
{
    public PUSH()
        : base(true)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var register = opcode.Children.UnsafeFirst.UnsafeAs<Register>();
        emulator.Push(emulator.Registers.GetRegisterPair(register));
    }
}
