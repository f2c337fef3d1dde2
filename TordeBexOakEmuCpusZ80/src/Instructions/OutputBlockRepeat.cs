/*
 * Runs one iteration of a repeating block output per Execute call. When B reaches zero, PC moves
 * past the instruction, TStates1 is charged and the finishing flag rules apply. Otherwise PC is
 * left unchanged so the opcode runs again, TStates2 is charged, WZ becomes PC plus one, and the
 * repeat flag rules apply.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class OutputBlockRepeat : OutputBlock
{
    protected OutputBlockRepeat(int hlModifier)
        : base(hlModifier, false)
    {
    }

    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        // Explicitly get it here so that if it's NOP it causes an exception.
        var definition = opcode.UnsafeGetDefinition();

        var value = ExecuteIteration(emulator);

        if (registers.B == 0)
        {
            registers.PC += definition.Length;
            emulator.TStates += definition.TStates1;

            SetFlags(emulator, value);
        }
        else
        {
            emulator.TStates += definition.TStates2!.Value;
            // This overwrites the WZ that ExecuteIteration set, so only the repeat path ends with
            // PC plus one.
            emulator.Registers.WZ = (ushort) (emulator.Registers.PC + 1);

            SetFlags(emulator, value, false);
        }
    }
}
