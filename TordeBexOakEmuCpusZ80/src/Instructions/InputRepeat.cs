/*
 * Runs one iteration of a repeating block input per Execute call. When B reaches zero, PC moves
 * past the instruction and TStates1 is charged. Otherwise PC stays put so the same opcode runs
 * again, TStates2 is charged and WZ becomes PC plus one.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class InputRepeat : InputBlock
{
    protected InputRepeat(int hlModifier)
        : base(hlModifier, false)
    {
    }

    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        // Explicitly get it here so that if it's NOP it causes an exception.
        var definition = opcode.UnsafeGetDefinition();

        // WZ is taken from BC before ExecuteIteration decrements B.
        registers.WZ = (ushort) (registers.BC + HLModifier);
        var value = ExecuteIteration(emulator);

        if (registers.B == 0)
        {
            registers.PC += definition.Length;
            emulator.TStates += definition.TStates1;

            SetFlags(emulator, value);
        }
        else
        {
            // The repeat path requires TStates2 in the definition.
            emulator.TStates += definition.TStates2!.Value;

            registers.WZ = (ushort) (registers.PC + 1);

            SetFlags(emulator, value, false);
        }
    }
}
