/*
 * Emulates Z80 read-modify-write instructions on a memory byte addressed as IX or IY plus a signed
 * displacement. Each method adds the displacement held in `latch` to the index register to get WZ
 * and `address`, and asks the bus handler for a memory read. It then transforms `data`, either by
 * setting one bit or by rotating it, and for the rotates it rebuilds F. Some variants copy the
 * result into a register. Finally it asks the handler to write the byte back to the same address
 * and returns through CompleteInstruction. The read must come before the transform, and the
 * transform must finish before the write.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Sets bit 6 of the byte at IX+d, writes it back, and also leaves the result in H. F is not
    /// touched, so flags from earlier instructions survive.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x06_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // The displacement in `latch` is read as signed, so 0x00..0x7F reach forward and
        // 0x80..0xFF reach backward. For example, IX=0x1000 and latch=0xFE give 0x1000 + (-2) =
        // 0x0FFE. The ushort cast keeps the sum within 16 bits.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        // WZ and `address` end up equal, so the read and the write below both target the byte that
        // WZ names.
        emulator.address = emulator.WZ;
        // The lines after this call use `emulator.data` as the byte at `address`, so this read has
        // to happen before the OR.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // OR only turns bit 6 on and never clears a bit. For example, 0x15 | 0x40 = 0x55, and a
        // byte that already has bit 6 set stays the same.
        emulator.data |= 0b0100_0000;
        // H gets exactly the byte that is written to memory, because `data` does not change
        // between this copy and the write.
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Set-bit methods pass false here, while the rotate methods in this file, which rewrite F,
        // pass true. Both pass 9.
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Same as the H variant, but the result is also copied into L. Only memory and L change; F
    /// keeps its earlier value.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x06_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // The sum wraps in 16 bits. For example, IX=0xFFFF and latch=0x01 give 0x10000, and the
        // cast turns that into 0x0000.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0xBF | 0x40 = 0xFF, and a read of 0x00 becomes 0x40.
        emulator.data |= 0b0100_0000;
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Memory-only form of set bit 6 at IX+d: no register receives the result, and F is left as it
    /// was.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x06_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        // `data` holds the fetched byte only after this request; the OR below works on that byte.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 0b0100_0000;
        // Memory is the only place the modified byte ends up in this variant.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Set bit 6 at IX+d with the result also placed in A. A is overwritten with the memory byte,
    /// not ORed with its old value.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x06_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0x01 | 0x40 = 0x41, and that value goes to both A and memory.
        emulator.data |= 0b0100_0000;
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Sets bit 7 of the byte at IX+d, stores it back, and also copies it into B. The flow matches
    /// the bit 6 methods; only the mask differs.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Mask 0x80 selects bit 7. For example, 0x7F | 0x80 = 0xFF, and 0x80 stays 0x80.
        emulator.data |= 0b1000_0000;
        // B's previous value is discarded, not combined.
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Set bit 7 at IX+d with a copy to C. No flags are computed.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // With IX=0x2000 and latch=0x80, which is -128 as sbyte, the address is 0x1F80.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0x00 becomes 0x80 and 0x12 becomes 0x92.
        emulator.data |= 0b1000_0000;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Set bit 7 at IX+d with a copy to D. Memory and D receive the same value.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0x55 | 0x80 = 0xD5.
        emulator.data |= 0b1000_0000;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Set bit 7 at IX+d with a copy to E.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // With IX=0x0005 and latch=0xFB, which is -5, the address is 0x0000. Larger negative
        // displacements wrap to the top of the 16-bit range.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0x3C | 0x80 = 0xBC.
        emulator.data |= 0b1000_0000;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Set bit 7 at IX+d with the result copied to H. IX itself is read only for the address and is
    /// never changed.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0x01 | 0x80 = 0x81.
        emulator.data |= 0b1000_0000;
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Set bit 7 at IX+d with the result copied to L.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0xC0 is already set in bit 7 and stays 0xC0.
        emulator.data |= 0b1000_0000;
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Memory-only set of bit 7 at IX+d: neither registers nor F change, only the byte in memory.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        // The write below sends whatever `data` holds after the OR, so the read has to complete
        // first.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 0b1000_0000;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Set bit 7 at IX+d with a copy to A.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int SET_0x07_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // For example, 0x40 | 0x80 = 0xC0, and that value goes to A and memory.
        emulator.data |= 0b1000_0000;
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // The false argument marks this as a set-bit method; the RLC, RRC and RL methods below all
        // pass true.
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Rotates the byte at IY+d left circularly, so bit 7 moves into both bit 0 and the carry. It
    /// stores the result in memory and in B, and replaces F with flags computed from the result.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // Same address rule as the IX methods, but based on IY: a signed displacement from `latch`
        // and a 16-bit wrap.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The old byte is kept because the carry flag needs its bit 7 after `data` has been
        // overwritten.
        var oldByte = emulator.data;
        // The shifts are done in int, so `data << 1` can reach bit 8; the byte cast drops it, and
        // `data >> 7` brings the old bit 7 into bit 0. For example, 0x81 gives 0x102 | 0x01 =
        // 0x103, which becomes 0x03.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.B = emulator.data;
        // F bits 7, 5 and 3 are copied straight from the result. Bits 4 and 1 are never set here,
        // so they end up cleared.
        var val = emulator.data & 0b1010_1000;
        // Carry, F bit 0, is the old bit 7. For 0x81 this is 1.
        val |= ((oldByte >> 7) & 1);
        // Bit 2 is set when the result has an even number of one bits: ~count & 1 is 1 exactly
        // when the count is even. For 0x03, two bits are set, so bit 2 is 1.
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        // Bit 6 is set only when the result is zero; the comparison gives 0 or 1, and the shift
        // places it. Tracing 0x81 through all the steps gives F = 0x05.
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        // F is rebuilt entirely from the result, so no earlier flag survives.
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // True is passed here, unlike in the set-bit methods; the rotates are the ones that
        // rewrite F.
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular left rotate of the byte at IY+d, with the result in memory and C and the flags
    /// rebuilt.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // For example, 0x40 becomes 0x80, because bit 7 was clear and nothing wraps round.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.C = emulator.data;
        var val = emulator.data & 0b1010_1000;
        // 0x40 had bit 7 clear, so carry is 0. F is then 0x80 from the sign bit, with odd parity
        // and not zero.
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular left rotate at IY+d with the result in memory and D.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // A zero byte rotates to zero, so Z and parity are set and carry is clear, giving F =
        // 0x44.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.D = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        // PopCount returns an int; only its lowest bit matters, so the ~ on higher bits does not
        // affect the & 1.
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular left rotate at IY+d, copied to E.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0xFF rotates to 0xFF. Carry is 1 and the count of eight is even, so F = 0xA8 | 0x04 |
        // 0x01 = 0xAD.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.E = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular left rotate at IY+d, copied to H. IY is used only for the address.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x08 becomes 0x10. Bit 3 of F was set by the source value but is now taken from the
        // result, so it is 0.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.H = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular left rotate at IY+d, copied to L.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x88 becomes 0x11 and carry is 1. The two bits set give even parity, so F = 0x05.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.L = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Memory-only circular left rotate at IY+d. F is still rebuilt, although no register receives
    /// the byte.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // As in the copying variants, the cast to byte discards the shifted-out ninth bit.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        // Even without a register copy, the flags depend only on the rotated byte and the old bit
        // 7.
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular left rotate at IY+d with the result also in A.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RLC_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x01 becomes 0x02, carry is 0, one bit is set so parity is odd, and F = 0x00.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.A = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Rotates the byte at IY+d right circularly, so bit 0 moves into both bit 7 and the carry. The
    /// result goes to memory and B, and F is rebuilt.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Kept so that the old bit 0 can become the carry after `data` is replaced.
        var oldByte = emulator.data;
        // `data << 7` moves the old bit 0 up to bit 7, and the byte cast drops the higher bits.
        // For example, 0x01 gives 0x00 | 0x80 = 0x80.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.B = emulator.data;
        // Carry comes from the old bit 0 here, where the left rotates use the old bit 7.
        var val = oldByte & 1;
        // Sign and bits 5 and 3 come from the result. For 0x01 the result is 0x80 and F becomes
        // 0x81: carry plus sign, odd parity, not zero.
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular right rotate at IY+d, copied to C.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x02 becomes 0x01 with carry 0 and odd parity, so F = 0x00.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.C = emulator.data;
        var val = oldByte & 1;
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular right rotate at IY+d, copied to D.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x00 stays 0x00, so F = 0x44, with zero and even parity set.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.D = emulator.data;
        var val = oldByte & 1;
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular right rotate at IY+d, copied to E.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x11 becomes 0x88 and carry is 1. Sign and bit 3 are set and parity is even, so F =
        // 0x8D.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.E = emulator.data;
        var val = oldByte & 1;
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular right rotate at IY+d, copied to H.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0xFE becomes 0x7F with carry 0. The seven bits set give odd parity, and F = 0x28 from
        // bits 5 and 3.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.H = emulator.data;
        var val = oldByte & 1;
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular right rotate at IY+d, copied to L.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0xFF stays 0xFF with carry 1, so F = 0xAD.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.L = emulator.data;
        var val = oldByte & 1;
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Memory-only circular right rotate at IY+d; F is still replaced.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // The rotated byte is both the value written back and the source of every flag bit except
        // carry.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        var val = oldByte & 1;
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Circular right rotate at IY+d with the result also in A.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RRC_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x03 becomes 0x81 and carry is 1. Two bits set give even parity, so F = 0x85.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.A = emulator.data;
        var val = oldByte & 1;
        val |= emulator.data & 0b1010_1000;
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Rotates the byte at IY+d left through the carry: the old carry enters bit 0 and the old bit
    /// 7 becomes the new carry. The result goes to memory and B.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // `&` binds tighter than `|`, so this is (data << 1) | (F & 1). It reads the old carry
        // before F is reassigned below, and moving the F assignment above this line would change
        // the result.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.B = emulator.data;
        var val = emulator.data & 0b1010_1000;
        // The new carry is the old bit 7. For example, 0x80 with carry 0 gives 0x00 and carry 1,
        // so F = 0x45.
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotate through carry at IY+d, copied to C. Unlike RLC, bit 0 comes from F, not from bit
    /// 7.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // For example, 0x01 with carry 1 gives 0x03, carry 0 and even parity, so F = 0x04.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.C = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotate through carry at IY+d, copied to D.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0xFF with carry 0 gives 0xFE with carry 1. Seven bits set give odd parity, so F = 0xA9.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.D = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotate through carry at IY+d, copied to E.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x00 with carry 1 gives 0x01 and carry 0, so F = 0x00: not zero, odd parity.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.E = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotate through carry at IY+d, copied to H.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x40 with carry 0 gives 0x80, so F = 0x80 from the sign bit, with odd parity and no
        // carry.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.H = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotate through carry at IY+d, copied to L.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0xC0 with carry 1 gives 0x81 and carry 1. Two bits set give even parity, so F = 0x85.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.L = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Memory-only left rotate through carry at IY+d. F is read for the incoming bit and then
    /// replaced.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // Only F bit 0 is used as input; its other bits are dropped by the & 1.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotate through carry at IY+d with the result also in A.
    /// </summary>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Part of generated pattern (unused in this instruction).")]
    private static int RL_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldByte = emulator.data;
        // 0x55 with carry 0 gives 0xAA, carry 0 and even parity, so F = 0xAC from bits 7, 5 and 3
        // plus parity.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.A = emulator.data;
        var val = emulator.data & 0b1010_1000;
        val |= ((oldByte >> 7) & 1);
        val |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        val |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)val;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }
}
