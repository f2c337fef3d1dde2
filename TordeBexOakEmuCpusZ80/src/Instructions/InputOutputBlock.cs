/*
 * Builds F after one block input or output transfer. S, Z and the 3/5 bits come from the already
 * decremented B, and N comes from bit 7 of the moved byte. C comes from adding the byte to the low
 * byte of carryModifier. When the instruction will repeat instead of finishing, the 3/5 bits come
 * from PC, and H and PV are worked out from B's next adjustment.
 */
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class InputOutputBlock : Z80Instruction
{
    protected InputOutputBlock(bool shouldAdvance = true)
        : base(shouldAdvance)
    {
    }

    protected static void SetFlags(Z80Emulator emulator, byte value, int carryModifier, bool willAdvance = true)
    {
        var registers = emulator.Registers;

        var b = registers.B;
        var flags = Flags.Take.S(b);
        flags = Flags.Set.Z(flags, b == 0);
        flags = Flags.Set.N(flags, value.GetBit(7));

        // Only the low byte of the modifier counts. For example, value 0xF0 with modifier 0x121
        // adds 0x21, giving k 0x111, so C is set.
        var k = value + (carryModifier & 0xff);
        var c = k > 0xff;
        flags = Flags.Set.C(flags, c);

        // A finishing or single step uses the plain rule, in which H copies C and PV is the parity
        // of the low three bits of k XOR B.
        if (willAdvance)
        {
            flags = Flags.Set.H(flags, c);
            flags = Flags.Set.PV(flags, ((byte) ((k & 0b111) ^ b)).Parity());
            flags = Flags.Copy.XY(flags, b);
        }
        else
        {
            flags = Flags.Set.X(flags, registers.PC.GetBit(11));
            flags = Flags.Set.Y(flags, registers.PC.GetBit(13));

            // With a carry, the byte's sign bit picks the direction of B's adjustment: set means B
            // minus one, clear means B plus one. H then tests whether that step crosses a nibble
            // boundary.
            if (c)
            {
                if (value.SignBit())
                {
                    flags = Flags.Set.H(flags, (b & 0x0f) == 0);
                    flags = Flags.Set.PV(flags, ((byte) ((k & 0b111) ^ b)).Parity() == ((byte) ((b - 1) & 0b111)).Parity());
                }
                else
                {
                    flags = Flags.Set.H(flags, (b & 0x0f) == 0x0f);
                    flags = Flags.Set.PV(flags, ((byte) ((k & 0b111) ^ b)).Parity() == ((byte) ((b + 1) & 0b111)).Parity());
                }
            }
            else
            {
                // With no carry, H is cleared and PV compares parities against B itself.
                flags = Flags.Reset.H(flags);
                flags = Flags.Set.PV(flags, ((byte) ((k & 0b111) ^ b)).Parity() == ((byte) (b & 0b111)).Parity());
            }
        }

        registers.F = (byte) flags;
        emulator.Flags.Modified = true;
    }
}
