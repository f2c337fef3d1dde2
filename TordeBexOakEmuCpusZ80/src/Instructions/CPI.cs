/*
 * Compares A with the byte at HL and discards the difference. It then decrements BC and increments
 * HL and WZ before the shared Search flag logic runs.
 */
using System.Diagnostics.Contracts;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class CPI() : Search(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        Registers registers = emulator.Registers;

        byte accumulator = registers.A;
        byte mem = emulator.Memory.ReadByte(registers.HL);
        byte result = (byte)(accumulator - mem);
        
        registers.BC--;
        registers.HL++;
        registers.WZ++;

        SetFlags(emulator, accumulator, mem, result, true);
    }
}
