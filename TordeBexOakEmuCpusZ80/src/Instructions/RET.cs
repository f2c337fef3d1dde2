/*
 * Returns when there is no condition or when the condition holds, passing the work to
 * emulator.Return. A failed condition only advances PC by the instruction length and charges
 * TStates1.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RET : Z80Instruction
{
    public RET()
        : base(false)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        // An opcode with no children is unconditional; otherwise the first child is read as the
        // condition.
        var shouldExecute = opcode.Children.Count == 0 || emulator.Flags.GetCondition(opcode.Children.UnsafeFirst.UnsafeAs<Condition>());
        if (shouldExecute)
        {
            emulator.Return(opcode);
        }
        else
        {
            var definition = opcode.UnsafeGetDefinition();
            emulator.Registers.PC += definition.Length;
            emulator.TStates += definition.TStates1;
        }
    }
}
