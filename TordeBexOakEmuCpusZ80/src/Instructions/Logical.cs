/*
 * Runs an 8-bit logic operation of A with one operand and rebuilds F from a fixed starting value.
 * A subclass supplies the operation and, through chn, any flag bits that must always be set.
 * Parity, zero, sign and the 3/5 bits then come from the result.
 */
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class Logical : Z80Instruction
{
    /// <summary>
    /// Holds preset flag bits shared by every execution of the instruction.
    /// </summary>
    private readonly int chn;

    private protected Logical(byte chn = 0)
        : base(true)
    {
        this.chn = chn;
    }

    public sealed override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var y = LoadByte(emulator, opcode.Children.UnsafeFirst);
        var result = Perform(registers.A, y);
        registers.A = result;

        // Starting from chn rather than F clears every bit the subclass did not preset. OR passes
        // 0, so its H, N and C end up clear.
        var flags = chn;
        flags = Flags.Set.PV(flags, result.Parity());
        flags = Flags.Set.Z(flags, result == 0x00);
        flags = Flags.Copy.SXY(flags, result);

        registers.F = (byte) flags;
        emulator.Flags.Modified = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected abstract byte Perform(byte x, byte y);
}
