/*
 * Holds the shared block input step: read port BC, store the byte at HL, move HL by HLModifier and
 * decrement B. Flags then go to the common routine, with C plus the modifier as the carry input.
 */
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;

// ReSharper disable UseRangeOperator

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class InputBlock : InputOutputBlock
{
    protected InputBlock(int hlModifier, bool shouldAdvance = true)
        : base(shouldAdvance)
    {
        HLModifier = hlModifier;
    }

    protected int HLModifier { get; }

    protected byte ExecuteIteration(Z80Emulator emulator)
    {
        var registers = emulator.Registers;
        // The port is read with the old B, because the decrement comes after the read.
        var value = emulator.IO.Read(registers.BC);
        emulator.Memory.WriteByte(registers.HL, value);
        // This is unchecked so HL wraps, as 0x0000 minus one giving 0xFFFF.
        registers.HL = unchecked((ushort) (registers.HL + HLModifier));
        registers.B--;

        return value;
    }

    protected void SetFlags(Z80Emulator emulator, byte value, bool willAdvance = true)
        => SetFlags(emulator, value, emulator.Registers.C + HLModifier, willAdvance);
}
