/*
 * Runs one step of a repeating compare of A against the byte at HL. PC is left in place so the
 * same instruction runs again until a match is found or BC reaches zero. Subclasses supply how HL
 * and WZ move, and the outcome of each step picks the T-state count and the X/Y flag rule.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class SearchRepeat : Search
{
    protected SearchRepeat() : base(shouldAdvance: false)
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected abstract ushort UpdateHLOrMEMPTR(ushort value);

    // Make sealed to prevent accidentally overriding this.
    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        OpcodeDefinition definition = opcode.UnsafeGetDefinition();

        var left = registers.A;
        var right = emulator.Memory.ReadByte(registers.HL);
        var result = (byte)(left - right);

        registers.HL = UpdateHLOrMEMPTR(registers.HL);
        // BC is decremented before the test, so a starting BC of 0 wraps to 0xFFFF and the search
        // keeps going.
        registers.BC--;

        if (result == 0 || registers.BC == 0)
        {
            // Search complete.
            registers.PC += definition.Length;

            registers.WZ = UpdateHLOrMEMPTR(registers.WZ);

            emulator.TStates += definition.TStates1;

            SetFlags(emulator, left, right, result);
        }
        else
        {
            registers.WZ = (ushort)(registers.PC + 1);

            emulator.TStates += definition.TStates2!.Value;

            SetFlags(emulator, left, right, result, willAdvance: false);
        }
    }
}
