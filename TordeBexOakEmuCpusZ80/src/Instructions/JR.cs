/*
 * Executes relative jumps, with or without a condition. A taken jump adds the signed offset and
 * the instruction length to PC, writes the target to both PC and WZ, and charges TStates2 when the
 * definition has it. A jump not taken only advances PC by the length and charges TStates1.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class JR : Z80Instruction
{
    public JR()
        : base(false)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var definition = opcode.UnsafeGetDefinition();

        var firstArg = opcode.Children.UnsafeFirst;
        var isJumpIfCondition = firstArg.Is(out Condition condition);
        var offset = (isJumpIfCondition ? opcode.Children.UnsafeGet(1) : firstArg).UnsafeAs<OffsetLiteral>();

        if (!isJumpIfCondition || emulator.Flags.GetCondition(condition))
        {
            // For example, PC 0x8000 with length 2 and offset -2 targets 0x8000 itself. Unchecked
            // wraps targets past 0xFFFF.
            var address = unchecked((ushort) (registers.PC + offset.Value + definition.Length));

            registers.PC = address;
            registers.WZ = address;

            emulator.TStates += definition.TStates2 ?? definition.TStates1;
        }
        else
        {
            registers.PC += definition.Length;

            emulator.TStates += definition.TStates1;
        }
    }
}
