/*
 * Rotates A's low nibble and the byte at HL left as one 12-bit value, writes the byte back, and
 * sets S, Z, parity, X and Y from the new A while carry keeps its value from the old F.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class RLD : Z80Instruction
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var memory = emulator.Memory;

        var value = memory.ReadByte(registers.HL);
        var a = registers.A;
        var lowNibbleA = a.LowNibble();
        // Example: A = 0x12 and (HL) = 0x34 give A = 0x13 and (HL) = 0x42.
        a = a.SetLowNibble(value.HighNibble());
        value = value.SetHighNibble(value.LowNibble());
        value = value.SetLowNibble(lowNibbleA);
        registers.A = a;
        registers.WZ = (ushort)(registers.HL + 1);

        memory.WriteByte(registers.HL, value);

        int f = registers.F;
        f = Flags.Set.PV(f, a.Parity());
        f = Flags.Set.Z(f, a == 0);
        f = Flags.Reset.HN(f);
        f = Flags.Copy.SXY(f, a);
        registers.F = (byte)f;

        emulator.Flags.Modified = true;
    }
}
