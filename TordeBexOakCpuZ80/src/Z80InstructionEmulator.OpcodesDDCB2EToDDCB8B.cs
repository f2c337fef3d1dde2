/*
 * Carries out the DDCB-prefixed shift, bit-test and bit-reset operations on the byte at IX plus a
 * signed displacement, each as a static generic method taking the emulator and a by-ref bus
 * handler. Every method forms the address from IX and the displacement in latch, stores it in WZ
 * and address, and requests a memory read; later steps use emulator.data as the fetched operand.
 * Shift and RES forms compute a new byte, may copy it into A, B, C, D, E, H or L, and request a
 * memory write of it; BIT forms only rebuild F. Each returns CompleteInstruction's result, passing
 * true for flag-changing forms and false for RES.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Arithmetic right shift of the memory byte with no register copy: bit 7 stays and is also
    /// copied into bit 6, and bit 0 leaves as carry. For example 0x81 becomes 0xC0 with carry 1,
    /// and 0x01 becomes 0x00 with carry 1 and the zero bit set.
    /// </summary>
    private static int SRA_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // latch is read as sbyte, so 0x80 to 0xFF count as -128 to -1, and the ushort cast wraps
        // the sum to 16 bits. IX 0x0005 with latch 0xFE gives 0x0003; IX 0xFFFF with latch 0x01
        // gives 0x0000.
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        // address is what both the read and the later write requests carry, so they hit the same
        // byte.
        emulator.address = emulator.WZ;
        // Every step after this reads emulator.data as the operand, so this request must leave the
        // byte at address in data before returning.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The original byte is saved because the next line overwrites data, and carry must come
        // from its old bit 0.
        var maskedData = emulator.data;
        // OR-ing the old bit 7 back in keeps the sign, so negative values stay negative after the
        // shift.
        emulator.data = unchecked((byte)((emulator.data >> 1) | ((emulator.data & 0x80))));
        // Bit 0 of the flag byte, the carry in Z80 layout, takes the bit shifted out.
        var flags = maskedData & 0x01;
        // Mask 0xA8 copies result bits 7, 5 and 3 into the same flag positions; bits 4 and 1 are
        // never set here, so they end cleared.
        flags |= emulator.data & 0xA8;
        // PopCount is even for an even number of set bits, so its inverted low bit is 1 then and
        // is shifted into bit 2. For 0xC0, two set bits give 0x04.
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        // Unsafe.BitCast turns the comparison into 1 or 0 so it can be shifted into bit 6 without
        // a branch.
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        // F is overwritten as a whole, so no flag from before the instruction survives, carry
        // included.
        emulator.F = (byte)flags;
        // The shifted byte goes back to the same address the read used; the write is requested
        // only after F is final.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same arithmetic right shift as SRA_IX_plus_d, with the result also stored in A.
    /// </summary>
    private static int SRA_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        // The chained assignment stores the shifted byte into A and data together, so A and the
        // memory write always agree.
        emulator.data = emulator.A = unchecked((byte)((emulator.data >> 1) | ((emulator.data & 0x80))));
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        // Parity is taken from the result, not the saved original: 0x03 shifts to 0x01, one set
        // bit, so bit 2 stays clear.
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Shift left with a 1 fed into bit 0 and the old bit 7 going to carry, result copied into B.
    /// For example 0x80 becomes 0x01 with carry 1. Because bit 0 is always 1 afterwards, the zero
    /// test in these SLL methods never sets bit 6.
    /// </summary>
    private static int SLL_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        // The shift runs in int and the byte cast drops the old bit 7; it survives only in
        // maskedData.
        emulator.data = unchecked((byte)((emulator.data << 1) | 0x01));
        // B gets the shifted byte before the write request, so the register and memory hold the
        // same value.
        emulator.B = emulator.data;
        // Sign, bit 5 and bit 3 are gathered first and carry is ORed in next; the masks do not
        // overlap, so the order of these ORs does not change F.
        var flags = emulator.data & 0xA8;
        // The old bit 7, moved down to bit 0, becomes the carry.
        flags |= ((maskedData >> 7) & 1);
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL with the result copied into C. Trace: 0x7F becomes 0xFF with carry 0; 0xFF &amp; 0xA8
    /// gives 0xA8 and eight set bits give 0x04, so F is 0xAC.
    /// </summary>
    private static int SLL_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)((emulator.data << 1) | 0x01));
        emulator.C = emulator.data;
        var flags = emulator.data & 0xA8;
        flags |= ((maskedData >> 7) & 1);
        // Parity from the shifted byte: with bit 0 forced to 1, an even count needs an odd count
        // among the other seven result bits.
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL with the result copied into D. Trace: 0x00 becomes 0x01 with carry 0; one set bit is odd
    /// parity, so F ends 0x00.
    /// </summary>
    private static int SLL_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)((emulator.data << 1) | 0x01));
        emulator.D = emulator.data;
        var flags = emulator.data & 0xA8;
        flags |= ((maskedData >> 7) & 1);
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL with the result copied into E. Trace: 0xC3 shifts to 0x187, the byte cast keeps 0x87,
    /// carry is 1, sign is set and four set bits give parity, so F is 0x85.
    /// </summary>
    private static int SLL_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)((emulator.data << 1) | 0x01));
        emulator.E = emulator.data;
        var flags = emulator.data & 0xA8;
        flags |= ((maskedData >> 7) & 1);
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL with the result copied into H. Trace: 0x55 becomes 0xAB with carry 0; 0xAB &amp; 0xA8
    /// gives 0xA8 and five set bits leave bit 2 clear, so F is 0xA8.
    /// </summary>
    private static int SLL_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)((emulator.data << 1) | 0x01));
        emulator.H = emulator.data;
        var flags = emulator.data & 0xA8;
        flags |= ((maskedData >> 7) & 1);
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL with the result copied into L; flags and the written byte are built exactly as in the
    /// other SLL methods.
    /// </summary>
    private static int SLL_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)((emulator.data << 1) | 0x01));
        emulator.L = emulator.data;
        var flags = emulator.data & 0xA8;
        flags |= ((maskedData >> 7) & 1);
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL on memory only; no register is changed, while F and the written byte match the
    /// register-copy variants.
    /// </summary>
    private static int SLL_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)((emulator.data << 1) | 0x01));
        var flags = emulator.data & 0xA8;
        flags |= ((maskedData >> 7) & 1);
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL with the result stored in A through the chained assignment, so A and memory receive the
    /// same byte.
    /// </summary>
    private static int SLL_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = emulator.A = unchecked((byte)((emulator.data << 1) | 0x01));
        var flags = emulator.data & 0xA8;
        flags |= ((maskedData >> 7) & 1);
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Logical right shift: bit 7 becomes 0, old bit 0 goes to carry, result copied into B. Trace:
    /// 0x01 becomes 0x00 with carry 1, zero parity counts as even and the zero bit is set, so F is
    /// 0x45.
    /// </summary>
    private static int SRL_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        // Bit 7 of the result is always 0, so the 0xA8 mask below never sets the sign bit for SRL.
        emulator.data = unchecked((byte)(emulator.data >> 1 & 0x7F));
        emulator.B = emulator.data;
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRL with the result copied into C. Trace: 0x80 becomes 0x40 with carry 0; 0x40 is outside
    /// the 0xA8 mask and has one set bit, so F is 0x00.
    /// </summary>
    private static int SRL_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)(emulator.data >> 1 & 0x7F));
        emulator.C = emulator.data;
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRL with the result copied into D. Trace: 0xFF becomes 0x7F with carry 1; 0x7F &amp; 0xA8
    /// gives 0x28 and seven set bits leave parity clear, so F is 0x29.
    /// </summary>
    private static int SRL_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)(emulator.data >> 1 & 0x7F));
        emulator.D = emulator.data;
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRL with the result copied into E, using the same flag construction.
    /// </summary>
    private static int SRL_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)(emulator.data >> 1 & 0x7F));
        emulator.E = emulator.data;
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRL with the result copied into H, using the same flag construction.
    /// </summary>
    private static int SRL_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)(emulator.data >> 1 & 0x7F));
        emulator.H = emulator.data;
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRL with the result copied into L, using the same flag construction.
    /// </summary>
    private static int SRL_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)(emulator.data >> 1 & 0x7F));
        emulator.L = emulator.data;
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRL on memory only; no register is changed.
    /// </summary>
    private static int SRL_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = unchecked((byte)(emulator.data >> 1 & 0x7F));
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRL with the result stored in A through the chained assignment.
    /// </summary>
    private static int SRL_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var maskedData = emulator.data;
        emulator.data = emulator.A = unchecked((byte)(emulator.data >> 1 & 0x7F));
        var flags = maskedData & 0x01;
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Tests bit 0 of the byte at IX plus displacement. Only F changes: no register is written and
    /// no memory write is requested, and it ends with CompleteInstruction(true, 6) instead of the 9
    /// passed by the read-modify-write methods.
    /// </summary>
    private static int BIT_0x00_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // value keeps only the tested bit, so it is either 0 or that bit's mask.
        var value = emulator.data & 0x01;
        // Starting from 0x10 sets bit 4, the half carry in Z80 layout, on every BIT; bit 1 is left
        // clear.
        var flags = 0x10;
        // Bits 5 and 3 come from W, not from the byte read from memory.
        flags |= emulator.W & 0x28;
        // value can reach 0x80 only when bit 7 is the one tested, so for bit 0 this always adds 0.
        flags |= value & 0x80;
        // Carry is copied from the previous F, so BIT never changes it.
        flags |= emulator.F & 0x01;
        // Bits 2 and 6 are both set when the tested bit is 0, so they always match. For data 0xFE,
        // value is 0 and F becomes 0x54 plus W & 0x28 and the old carry.
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 1 with mask 0x02; data 0x02 leaves bits 2 and 6 clear, data 0xFD sets both.
    /// </summary>
    private static int BIT_0x01_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var value = emulator.data & 0x02;
        var flags = 0x10;
        flags |= emulator.W & 0x28;
        flags |= value & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 2 with mask 0x04, building F as the other BIT methods do.
    /// </summary>
    private static int BIT_0x02_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var value = emulator.data & 0x04;
        var flags = 0x10;
        flags |= emulator.W & 0x28;
        flags |= value & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 3 with mask 0x08; bit 3 of F still comes from W, not from this tested bit.
    /// </summary>
    private static int BIT_0x03_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var value = emulator.data & 0x08;
        var flags = 0x10;
        flags |= emulator.W & 0x28;
        flags |= value & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 4 with mask 0x10; the tested value never reaches F bit 4, which is already forced
    /// to 1.
    /// </summary>
    private static int BIT_0x04_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var value = emulator.data & 0x10;
        var flags = 0x10;
        flags |= emulator.W & 0x28;
        flags |= value & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 5 with mask 0x20; F bit 5 comes from W regardless of the result.
    /// </summary>
    private static int BIT_0x05_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var value = emulator.data & 0x20;
        var flags = 0x10;
        flags |= emulator.W & 0x28;
        flags |= value & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 6 with mask 0x40; a clear bit sets both the zero and parity bits.
    /// </summary>
    private static int BIT_0x06_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var value = emulator.data & 0x40;
        var flags = 0x10;
        flags |= emulator.W & 0x28;
        flags |= value & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 7, the only BIT where value &amp; 0x80 can set the sign bit. For data 0x80, F is
    /// 0x90 plus W &amp; 0x28 and the old carry, with bits 2 and 6 clear.
    /// </summary>
    private static int BIT_0x07_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var value = emulator.data & 0x80;
        var flags = 0x10;
        flags |= emulator.W & 0x28;
        flags |= value & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 2;
        flags |= Unsafe.BitCast<bool, byte>(value == 0x00) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Clears bit 0 of the memory byte, copies the result into B and writes it back. F is not
    /// touched, and CompleteInstruction gets false.
    /// </summary>
    private static int RES_0x00_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // AND with 0xFE clears only bit 0: 0x0F becomes 0x0E, while 0x0E stays 0x0E and is still
        // written back.
        emulator.data &= 0xFE;
        // B gets the modified byte, not the original read from memory.
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 0 with the cleared byte also copied into C.
    /// </summary>
    private static int RES_0x00_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFE;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 0 with the cleared byte also copied into D.
    /// </summary>
    private static int RES_0x00_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFE;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 0 with the cleared byte also copied into E.
    /// </summary>
    private static int RES_0x00_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFE;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 0 with the cleared byte also copied into H.
    /// </summary>
    private static int RES_0x00_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFE;
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 0 with the cleared byte also copied into L.
    /// </summary>
    private static int RES_0x00_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFE;
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 0 on memory only; no register receives the result.
    /// </summary>
    private static int RES_0x00_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFE;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 0 with the cleared byte also copied into A; the register copy comes before the write
    /// request, as in the other RES methods.
    /// </summary>
    private static int RES_0x00_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFE;
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Clears bit 1 with mask 0xFD and copies the result into B; for example 0x03 becomes 0x01.
    /// </summary>
    private static int RES_0x01_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFD;
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 1 with the result also copied into C; other bits of the byte pass through unchanged.
    /// </summary>
    private static int RES_0x01_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFD;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 1 with the result also copied into D; 0xFF becomes 0xFD.
    /// </summary>
    private static int RES_0x01_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 0xFD;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// RES 1 with the result also copied into E; F is left as it was.
    /// </summary>
    private static int RES_0x01_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort)(emulator.IX + (sbyte)emulator.latch));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Mask 0xFD differs from 0xFE only in which single bit it clears.
        emulator.data &= 0xFD;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
}
