/*
 * Decrements B and jumps relative while B is still nonzero, otherwise falls through; PC and
 * T-states are handled here on both branches.
 */
using System.Diagnostics.Contracts;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class DJNZ() : Z80Instruction(shouldAdvance: false)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;

        OpcodeDefinition definition = opcode.UnsafeGetDefinition();
        OffsetLiteral offset = opcode.Children.UnsafeFirst.UnsafeAs<OffsetLiteral>();

        registers.B--;
        if (registers.B != 0)
        {
            // The offset is added to the address after this instruction: at 0x8000 with length 2,
            // offset -2 lands back on 0x8000.
            ushort newPC = (ushort)(registers.PC + offset.Value + definition.Length);
            registers.PC = newPC;
            registers.WZ = newPC;
            emulator.TStates += definition.TStates2!.Value;
        }
        else
        {
            registers.PC += definition.Length;
            emulator.TStates += definition.TStates1;
        }
    }
}
