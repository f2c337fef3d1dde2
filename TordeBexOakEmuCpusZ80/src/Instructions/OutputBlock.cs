/*
 * Holds the shared block output step: read the byte at HL, decrement B, then write to port BC, so
 * the port address sees the new B. It then moves HL and sets WZ from the new BC plus the step.
 * Flags use L, taken after HL moved, as the carry input.
 */
using TordeBex.BinaryPrimitives;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class OutputBlock : InputOutputBlock
{
    private int hlModifier;

    protected OutputBlock(int hlModifier, bool shouldAdvance = true)
        : base(shouldAdvance)
    {
        this.hlModifier = hlModifier;
    }

    protected byte ExecuteIteration(Z80Emulator emulator)
    {
        var registers = emulator.Registers;
        var value = emulator.Memory.ReadByte(registers.HL);

        // For example, BC 0x0310 sends the byte to port 0x0210.
        registers.B--;
        emulator.IO.Write(registers.BC, value);

        registers.HL = unchecked((ushort) (registers.HL + hlModifier));

        registers.WZ = unchecked((ushort) (registers.BC + hlModifier)); // Undocumented

        return value;
    }

    protected static void SetFlags(Z80Emulator emulator, byte value, bool willAdvance = true)
        => SetFlags(emulator, value, emulator.Registers.L, willAdvance);
}
