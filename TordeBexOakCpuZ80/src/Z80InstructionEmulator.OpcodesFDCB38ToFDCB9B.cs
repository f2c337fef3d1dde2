/*
 * Runs IY-indexed shift, bit-test and bit-reset handlers. Each is a static generic method that
 * takes the emulator and a bus handler passed by reference. Every handler adds the signed
 * displacement in latch to IY, stores that address in WZ and address, and asks the handler for a
 * memory read. It then treats emulator.data as the fetched byte. SRL and RES change that byte and
 * request a write to the same address, in some variants also copying it into a register. BIT only
 * inspects the byte and rebuilds F. Every path ends by returning CompleteInstruction's result.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

// ReSharper disable once CheckNamespace
namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Z80 instruction emulator using a handler-based approach.
/// </summary>
public sealed partial class Z80InstructionEmulator
{
    #pragma warning disable MA0051

    // Opcode 0xCB 0x38: SRL (IY+d), B
    private static int SRL_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // The displacement byte in latch is read as signed, so 0x80 to 0xFF reach backwards. IY
        // 0x1000 with latch 0xFE gives 0x1000 - 2 = 0x0FFE, and the ushort cast wraps IY 0x0001
        // with latch 0xFE round to 0xFFFF.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        // address is set from WZ before the read and is not changed again in this method, so the
        // later write goes back to the byte that was read.
        emulator.address = emulator.WZ;
        // From here on the method uses emulator.data as the byte fetched from address. The value
        // passed in this call is whatever data held beforehand.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The carry is taken before data is overwritten. Bit 0 falls out of the shift and becomes
        // bit 0 of F; read after the shift, it would be the old bit 1 instead.
        var carry = emulator.data & 0x01;
        // Shifts right by one with a zero entering bit 7. For example 0x81 becomes 0x40 with carry
        // 1, and 0x01 becomes 0x00 with carry 1.
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        // Undocumented: also copy result to B register
        emulator.B = emulator.data;
        // F is rebuilt from scratch, so bits 4 and 1 end up clear and the previous carry is not
        // kept.
        var f = carry;
        // Copies bits 7, 5 and 3 of the result. Bit 7 is always clear after the shift, so only
        // bits 5 and 3 can come through.
        f |= emulator.data & 0xA8;
        // Bit 2 is set when the result has an even number of one bits. 0x03 has a count of 2, ~2
        // ends in binary 01, and 1 << 2 gives 0x04. 0x40 has a count of 1 and gives 0.
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        // The bool converts to 1 or 0, so bit 6 is set only for a zero result. For input 0x01 the
        // result is 0x00 and F becomes 0x01 | 0x04 | 0x40 = 0x45.
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        // Writes the shifted byte back to the address it was read from, so B and memory now hold
        // the same value.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Every SRL handler here passes true and 9. The RES handlers pass false and 9, and the BIT
        // handlers pass true and 6.
        return emulator.CompleteInstruction(true, 9);
    }

    // Opcode 0xCB 0x39: SRL (IY+d), C
    private static int SRL_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Same address rule as the other SRL handlers: IY 0x8000 with latch 0x10 gives 0x8010.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data & 0x01;
        // Input 0xFE shifts to 0x7F with carry 0. 0x7F has seven one bits, so bit 2 stays clear,
        // and F = 0x7F & 0xA8 = 0x28.
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        // Undocumented: also copy result to C register
        emulator.C = emulator.data;
        var f = carry;
        f |= emulator.data & 0xA8;
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        // The write follows the flag update, and nothing in between touches address.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    // Opcode 0xCB 0x3A: SRL (IY+d), D
    private static int SRL_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data & 0x01;
        // Input 0x00 stays 0x00 with carry 0. A count of zero ones is even and the result is zero,
        // so F = 0x04 | 0x40 = 0x44.
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        // Undocumented: also copy result to D register
        emulator.D = emulator.data;
        var f = carry;
        f |= emulator.data & 0xA8;
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        // C, D and the other register copies happen before the write, but they do not affect the
        // value or address written.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    // Opcode 0xCB 0x3B: SRL (IY+d), E
    private static int SRL_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data & 0x01;
        // Input 0x55 gives 0x2A with carry 1. 0x2A & 0xA8 = 0x28, and 0x2A has three one bits, so
        // F = 0x01 | 0x28 = 0x29.
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        // Undocumented: also copy result to E register
        emulator.E = emulator.data;
        var f = carry;
        f |= emulator.data & 0xA8;
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    // Opcode 0xCB 0x3C: SRL (IY+d), H
    private static int SRL_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // carry must be read here, before the shift on the next line replaces data.
        var carry = emulator.data & 0x01;
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        // Undocumented: also copy result to H register
        emulator.H = emulator.data;
        var f = carry;
        f |= emulator.data & 0xA8;
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    // Opcode 0xCB 0x3D: SRL (IY+d), L
    private static int SRL_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data & 0x01;
        // Input 0xA0 gives 0x50 with carry 0. 0x50 & 0xA8 is 0 and 0x50 has two one bits, so F =
        // 0x04.
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        // Undocumented: also copy result to L register
        emulator.L = emulator.data;
        var f = carry;
        f |= emulator.data & 0xA8;
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    // Opcode 0xCB 0x3E: SRL (IY+d)
    private static int SRL_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data & 0x01;
        // Unlike the handlers around it, this variant copies the result into no register; only F
        // and memory change.
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        var f = carry;
        f |= emulator.data & 0xA8;
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        // This write is the only place the shifted byte leaves the method.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    // Opcode 0xCB 0x3F: SRL (IY+d), A
    private static int SRL_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data & 0x01;
        // A receives the result too, so afterwards A equals the written memory byte and F
        // describes that value.
        emulator.data = (byte)((emulator.data >> 1) & 0x7F);
        // Undocumented: also copy result to A register
        emulator.A = emulator.data;
        var f = carry;
        f |= emulator.data & 0xA8;
        f |= ((~BitOperations.PopCount(emulator.data)) & 0x01) << 2;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        emulator.F = (byte)f;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// BIT 0,(IY+d) reads the byte at IY plus the signed displacement and reports whether bit 0 is
    /// clear. It changes F only: nothing is written back and no other register changes. The next
    /// seven handlers repeat this with masks 0x02, 0x04 and so on up to 0x80.
    /// </summary>
    private static int BIT_0x00_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // bitResult keeps the tested bit in place, 0x01 if set or 0 if clear; it is not shifted
        // down to bit 0.
        var bitResult = emulator.data & 0x01;
        // f starts with bit 4 set, and nothing below clears it, so bit 4 of F is set for every
        // outcome.
        var f = 0x10;
        // Bits 5 and 3 of F come from W, not from the byte read. For W 0x2F this adds 0x2F & 0x28
        // = 0x28.
        f |= emulator.W & 0x28;
        // For mask 0x01 this is always 0, so bit 7 of F ends clear.
        f |= bitResult & 0x80;
        // Only bit 0 of the previous F survives; every other old flag is dropped, and bit 1 ends
        // up clear.
        f |= emulator.F & 0x01;
        // Bits 2 and 6 are both set when the tested bit is 0. Data 0xFE gives bitResult 0, so F =
        // 0x10 | 0x04 | 0x40, plus the W bits and the kept bit 0.
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        // Unlike SRL and RES, BIT issues no memory write before returning through
        // CompleteInstruction with true and 6.
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 1 with mask 0x02, using the same flag rules as the bit 0 handler.
    /// </summary>
    private static int BIT_0x01_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Data 0x02 gives bitResult 0x02, which leaves bits 2 and 6 clear, so F = 0x10 | W bits |
        // old bit 0.
        var bitResult = emulator.data & 0x02;
        var f = 0x10;
        f |= emulator.W & 0x28;
        f |= bitResult & 0x80;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 2 with mask 0x04; the flags are composed as in the bit 0 handler.
    /// </summary>
    private static int BIT_0x02_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Data 0xFB gives bitResult 0, which sets bits 2 and 6 of F.
        var bitResult = emulator.data & 0x04;
        var f = 0x10;
        f |= emulator.W & 0x28;
        f |= bitResult & 0x80;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 3 with mask 0x08; the flags are composed as in the bit 0 handler.
    /// </summary>
    private static int BIT_0x03_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var bitResult = emulator.data & 0x08;
        var f = 0x10;
        // With W 0x08, bit 3 of F is set whatever bit 3 of data holds; the tested bit and this
        // copied bit are unrelated.
        f |= emulator.W & 0x28;
        f |= bitResult & 0x80;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 4 with mask 0x10; the flags are composed as in the bit 0 handler.
    /// </summary>
    private static int BIT_0x04_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // A set bit 4 gives bitResult 0x10, but that value is only used through the 0x80 mask and
        // the zero tests. Bit 4 of F comes only from the 0x10 start value.
        var bitResult = emulator.data & 0x10;
        var f = 0x10;
        f |= emulator.W & 0x28;
        f |= bitResult & 0x80;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 5 with mask 0x20; the flags are composed as in the bit 0 handler.
    /// </summary>
    private static int BIT_0x05_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var bitResult = emulator.data & 0x20;
        var f = 0x10;
        // Bit 5 of F follows W here, not the tested bit 5 of data.
        f |= emulator.W & 0x28;
        f |= bitResult & 0x80;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 6 with mask 0x40; the flags are composed as in the bit 0 handler.
    /// </summary>
    private static int BIT_0x06_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Data 0x40 gives bitResult 0x40. 0x40 & 0x80 is 0, so bit 7 of F stays clear even when
        // the bit is set.
        var bitResult = emulator.data & 0x40;
        var f = 0x10;
        f |= emulator.W & 0x28;
        f |= bitResult & 0x80;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 6);
    }

    /// <summary>
    /// Tests bit 7 with mask 0x80. This is the only BIT handler in which bitResult can reach bit 7
    /// of F.
    /// </summary>
    private static int BIT_0x07_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var bitResult = emulator.data & 0x80;
        var f = 0x10;
        f |= emulator.W & 0x28;
        // With data 0x80, bitResult 0x80 passes the mask and sets bit 7 of F. With data 0x7F it is
        // 0, so bit 7 stays clear and bits 2 and 6 are set instead.
        f |= bitResult & 0x80;
        f |= emulator.F & 0x01;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 2;
        f |= Unsafe.BitCast<bool, byte>(bitResult == 0x00) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 6);
    }

    // Opcode 0xCB 0x80: RES 0,(IY+d), B
    private static int RES_0x00_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // The address is IY plus the signed displacement. For example IY 0x4000 with latch 0xFF
        // gives 0x3FFF.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFE clears only bit 0: 0x0F becomes 0x0E. A byte whose bit 0 is already clear keeps its
        // value.
        emulator.data &= 0xFE;
        // Undocumented: also copy result to B register
        emulator.B = emulator.data;
        // The write is requested even when the byte did not change.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // RES leaves F untouched and passes false. The handlers in this file that rebuild F pass
        // true.
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x81: RES 0,(IY+d), C
    private static int RES_0x00_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Mask 0xFE again: 0xFF becomes 0xFE, and C receives that same value.
        emulator.data &= 0xFE;
        // Undocumented: also copy result to C register
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x82: RES 0,(IY+d), D
    private static int RES_0x00_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x01 becomes 0x00, and F is not updated even though the result is zero.
        emulator.data &= 0xFE;
        // Undocumented: also copy result to D register
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x83: RES 0,(IY+d), E
    private static int RES_0x00_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x81 becomes 0x80; the other seven bits pass through unchanged.
        emulator.data &= 0xFE;
        // Undocumented: also copy result to E register
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x84: RES 0,(IY+d), H
    private static int RES_0x00_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x33 becomes 0x32, and H receives the same byte that is written.
        emulator.data &= 0xFE;
        // Undocumented: also copy result to H register
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x85: RES 0,(IY+d), L
    private static int RES_0x00_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFF becomes 0xFE before L and memory receive it.
        emulator.data &= 0xFE;
        // Undocumented: also copy result to L register
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x86: RES 0,(IY+d)
    private static int RES_0x00_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // In this variant no named register receives the result; only data and the memory byte
        // change.
        emulator.data &= 0xFE;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x87: RES 0,(IY+d), A
    private static int RES_0x00_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // A and the written byte end up equal after this instruction.
        emulator.data &= 0xFE;
        // Undocumented: also copy result to A register
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x88: RES 1,(IY+d), B
    private static int RES_0x01_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFD clears only bit 1: 0x03 becomes 0x01, and 0xFF becomes 0xFD.
        emulator.data &= 0xFD;
        // Undocumented: also copy result to B register
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x89: RES 1,(IY+d), C
    private static int RES_0x01_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x02 becomes 0x00 with F left as it was.
        emulator.data &= 0xFD;
        // Undocumented: also copy result to C register
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x8A: RES 1,(IY+d), D
    private static int RES_0x01_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x06 becomes 0x04.
        emulator.data &= 0xFD;
        // Undocumented: also copy result to D register
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x8B: RES 1,(IY+d), E
    private static int RES_0x01_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // A byte with bit 1 already clear, such as 0x05, is written back unchanged.
        emulator.data &= 0xFD;
        // Undocumented: also copy result to E register
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x8C: RES 1,(IY+d), H
    private static int RES_0x01_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFF becomes 0xFD before H and memory receive it.
        emulator.data &= 0xFD;
        // Undocumented: also copy result to H register
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x8D: RES 1,(IY+d), L
    private static int RES_0x01_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x0A becomes 0x08.
        emulator.data &= 0xFD;
        // Undocumented: also copy result to L register
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x8E: RES 1,(IY+d)
    private static int RES_0x01_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Only memory receives the cleared byte in this variant.
        emulator.data &= 0xFD;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x8F: RES 1,(IY+d), A
    private static int RES_0x01_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x22 becomes 0x20, and A ends up with that value.
        emulator.data &= 0xFD;
        // Undocumented: also copy result to A register
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x90: RES 2,(IY+d), B
    private static int RES_0x02_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFB clears only bit 2: 0x07 becomes 0x03, and 0x04 becomes 0x00.
        emulator.data &= 0xFB;
        // Undocumented: also copy result to B register
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x91: RES 2,(IY+d), C
    private static int RES_0x02_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFF becomes 0xFB before C and memory receive it.
        emulator.data &= 0xFB;
        // Undocumented: also copy result to C register
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x92: RES 2,(IY+d), D
    private static int RES_0x02_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x0C becomes 0x08.
        emulator.data &= 0xFB;
        // Undocumented: also copy result to D register
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x93: RES 2,(IY+d), E
    private static int RES_0x02_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // A byte with bit 2 clear, such as 0x03, stays 0x03.
        emulator.data &= 0xFB;
        // Undocumented: also copy result to E register
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x94: RES 2,(IY+d), H
    private static int RES_0x02_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x14 becomes 0x10.
        emulator.data &= 0xFB;
        // Undocumented: also copy result to H register
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x95: RES 2,(IY+d), L
    private static int RES_0x02_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xF4 becomes 0xF0.
        emulator.data &= 0xFB;
        // Undocumented: also copy result to L register
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x96: RES 2,(IY+d)
    private static int RES_0x02_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Only memory receives the cleared byte in this variant.
        emulator.data &= 0xFB;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x97: RES 2,(IY+d), A
    private static int RES_0x02_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x05 becomes 0x01, and A ends up with that value.
        emulator.data &= 0xFB;
        // Undocumented: also copy result to A register
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x98: RES 3,(IY+d), B
    private static int RES_0x03_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xF7 clears only bit 3: 0x0F becomes 0x07, and 0x08 becomes 0x00.
        emulator.data &= 0xF7;
        // Undocumented: also copy result to B register
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x99: RES 3,(IY+d), C
    private static int RES_0x03_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFF becomes 0xF7 before C and memory receive it.
        emulator.data &= 0xF7;
        // Undocumented: also copy result to C register
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x9A: RES 3,(IY+d), D
    private static int RES_0x03_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x18 becomes 0x10.
        emulator.data &= 0xF7;
        // Undocumented: also copy result to D register
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    // Opcode 0xCB 0x9B: RES 3,(IY+d), E
    private static int RES_0x03_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // A byte with bit 3 clear, such as 0x07, is written back unchanged.
        emulator.data &= 0xF7;
        // Undocumented: also copy result to E register
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Like every RES handler here, returns through CompleteInstruction with false and 9 after
        // the memory write.
        return emulator.CompleteInstruction(false, 9);
    }

    #pragma warning restore MA0051
}
