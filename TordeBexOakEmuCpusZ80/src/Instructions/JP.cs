using TordeBex.OakAsm;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Disassembly;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

/// <summary>
/// Absolute jump, either plain or conditional, to a literal address or to a register pair such as
/// HL.
/// </summary>
public sealed class JP : Z80Instruction
{
    public JP()
        : base(false)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        // Explicitly get its definition here so that if it's encoded incorrectly it causes an exception rather than runs as
        // something else.
        var definition = opcode.UnsafeGetDefinition();

        var firstArg = opcode.Children.UnsafeFirst;
        var isJumpIfCondition = firstArg.Is(out Condition condition);
        var toJumpTo = isJumpIfCondition ? opcode.Children.UnsafeGet(1) : firstArg;
        // A ValueAt operand jumps to the register pair's contents and does not read memory.
        var address = toJumpTo.Is(out ValueAt valueAt)
            ? registers.GetRegisterPair(valueAt.Children.UnsafeFirst.UnsafeAs<Register>())
            : toJumpTo.UnsafeAs<WordLiteral>().Value;
        // JP (HL), JP (IX) and JP (IY) don't affect WZ.
        if (toJumpTo.Type != NodeType.ValueAt)
        {
            registers.WZ = address;
        }

        // condition is only read when the first child really was a Condition.
        if (!isJumpIfCondition || emulator.Flags.GetCondition(condition!))
        {
            registers.PC = address;
        }
        else
        {
            // A conditional jump not taken moves on past the instruction, while WZ still holds the
            // target.
            registers.PC += definition.Length;
        }

        // Both outcomes cost the same TStates1 here.
        emulator.TStates += definition.TStates1;
    }
}
