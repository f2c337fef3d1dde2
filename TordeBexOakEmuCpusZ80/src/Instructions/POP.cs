/*
 * Pops a word through the emulator's stack and stores it in the register pair named by the only
 * operand.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class POP : Z80Instruction
{
    public POP()
        : base(true)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var register = opcode.Children.UnsafeFirst.UnsafeAs<Register>();
        emulator.Registers.SetRegisterPair(register, emulator.Pop());
    }
}
