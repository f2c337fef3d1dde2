/*
 * Emulates a call that may carry a condition, updating PC and the T-state count itself on both
 * branches.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class CALL() : Z80Instruction(shouldAdvance: false)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;
        
        OpcodeDefinition definition = opcode.UnsafeGetDefinition();
        OakAsmNode firstOperand = opcode.Children.UnsafeFirst;
        bool hasCondition = firstOperand.Is(NodeType.Condition, out Condition? condition);
        // With a condition the target is the second operand, otherwise the first.
        ushort address = LoadWord(emulator, hasCondition ? opcode.Children.UnsafeGet(1) : firstOperand);
        
        if (!hasCondition || emulator.Flags.GetCondition(condition!))
        {
            // Pushes the address of the following instruction: a 3-byte call at 0x1000 pushes
            // 0x1003.
            emulator.Push((ushort)(registers.PC + opcode.Definition.Length));
            registers.PC = address;
            // A taken call uses TStates2 when the definition has one and falls back to TStates1.
            emulator.TStates += definition.TStates2 ?? definition.TStates1;
        }
        else
        {
            registers.PC += definition.Length;
            emulator.TStates += definition.TStates1;
        }
        
        // WZ gets the target even when the call is not taken.
        registers.WZ = address;
    }
}
