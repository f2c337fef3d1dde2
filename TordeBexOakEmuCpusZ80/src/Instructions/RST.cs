/*
 * Calls a fixed restart vector: pushes the address after the instruction, jumps to the vector
 * given as a byte literal and adds the instruction's T-states.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RST : Z80Instruction
{
    /// <summary>
    /// The base is told not to advance PC, since Execute sets PC to the vector itself.
    /// </summary>
    public RST() : base(shouldAdvance: false)
    {
        // OK
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;

        var vectorArgument = (ByteLiteral)opcode.Children.UnsafeFirst;

        emulator.Push((ushort)(registers.PC + opcode.Definition.Length));
        registers.PC = vectorArgument.Value;
        registers.WZ = vectorArgument.Value;

        emulator.TStates += opcode.UnsafeGetDefinition().TStates1;
    }
}
