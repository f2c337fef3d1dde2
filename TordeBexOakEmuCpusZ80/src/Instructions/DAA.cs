/*
 * Adjusts A after BCD arithmetic. A 0x06 correction fixes the low digit and 0x60 fixes the high
 * digit, and they are subtracted when N is set and added otherwise.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class DAA() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;
        
        byte value = registers.A;
        byte lowNibble = value.LowNibble();
        
        int correction = 0;
        int f = registers.F;
        bool hSet = emulator.Flags.H;
        
        if (hSet || lowNibble > 9)
        {
            correction += 0x06;
        }
        
        // C is only ever set here, never cleared, and N is left untouched.
        if (emulator.Flags.C || value > 0x99)
        {
            correction += 0x60;
            f = Flags.Set.C(f);
        }
        
        bool nSet = emulator.Flags.N;
        // Example: A=0x9A with no flags set adds 0x66, giving 0x00 with C, H and Z set.
        var result = (byte)(nSet ? value - correction : value + correction);
        registers.A = result;

        f = Flags.Set.H(f, nSet ? (hSet ? lowNibble < 6 : false) : lowNibble >= 10);
        f = Flags.Set.Z(f, result == 0);
        f = Flags.Set.PV(f, result.Parity());
        f = Flags.Copy.SXY(f, result);
        registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
