/*
 * Base for repeating block copies. Each Execute moves one byte from HL to DE, lets the subclass
 * step DE and HL, then decrements BC. While BC is nonzero, PC stays put so the same instruction
 * runs again. Once BC reaches zero, PC moves past it.
 */
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class CopyRepeat() : Z80Instruction(shouldAdvance: false)
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected abstract void UpdateDEAndHL(Registers registers);

    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        OpcodeDefinition definition = opcode.UnsafeGetDefinition();

        byte value = emulator.Memory.ReadByte(emulator.Registers.HL);
        emulator.Memory.WriteByte(emulator.Registers.DE, value);
        UpdateDEAndHL(emulator.Registers);
        emulator.Registers.BC--;

        if (emulator.Registers.BC == 0)
        {
            emulator.Registers.PC += definition.Length;
            emulator.TStates += definition.TStates1;
            SetFlags(emulator, value, true);
        }
        else
        {
            // A repeating step requires TStates2 to be present on the definition.
            emulator.TStates += definition.TStates2!.Value;
            // While repeating, WZ is PC + 1, and X/Y come from bits 11 and 13 of PC instead of
            // from the copied byte.
            emulator.Registers.WZ = (ushort)(emulator.Registers.PC + 1);
            SetFlags(emulator, value, false);
        }
    }

    private static void SetFlags(Z80Emulator emulator, byte value, bool willAdvance)
    {
        Registers registers = emulator.Registers;

        int f = registers.F;
        f = Flags.Reset.HN(f);
        // PV stays set while the loop continues and is cleared on the final step.
        f = Flags.Set.PV(f, !willAdvance);
        if (willAdvance)
        {
            var n = (byte)(value + registers.A);
            f = Flags.Set.X(f, n.GetBit(3));
            f = Flags.Set.Y(f, n.GetBit(1));
        }
        else
        {
            f = Flags.Set.X(f, registers.PC.GetBit(11));
            f = Flags.Set.Y(f, registers.PC.GetBit(13));
        }

        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
