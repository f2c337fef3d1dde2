/*
 * Emulates the rotate and shift instructions RR, SLA, SRA and SLL on the byte at IY plus a signed
 * displacement, each in a form that also copies the result into B, C, D, E, H, L or A and a form
 * that only writes memory. Every method follows one sequence: compute the effective address into
 * WZ and address, request a memory read, transform emulator.data, optionally copy it to a
 * register, rebuild F from the result, request a memory write to the same address, then return
 * what CompleteInstruction gives for true and 9. The generic handler may be a ref struct, so calls
 * bind to the concrete handler type. The methods share state only through emulator fields: latch
 * must hold the displacement before one runs, and data carries the fetched byte in and the result
 * out.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// RR with a copy to B rotates right through bit 0 of F: the old F bit 0 enters result bit 7,
    /// and the old byte's bit 0 becomes the new flag bit 0.
    /// </summary>
    private static int RR_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        // The sbyte cast makes latch 0x00–0x7F add 0 to 127 and 0x80–0xFF subtract 128 to 1, so IY
        // 0x1000 with latch 0xFE gives 0x0FFE. The ushort cast wraps the sum, so IY 0xFFFF with
        // latch 0x01 gives 0x0000.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        // address has to be set before the read request, which passes emulator.address to the
        // handler; the final write reuses it unchanged.
        emulator.address = emulator.WZ;
        // From here on emulator.data is treated as the byte fetched from that address; the value
        // handed to the handler is whatever data held beforehand.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // carry keeps the unmodified byte, because data is overwritten on the next step and its
        // old bit 0 is still needed for the flags.
        var carry = emulator.data;
        // F bit 0 is read here, before F is rebuilt below; rebuilding F first would rotate in the
        // new carry instead of the old one. Example: 0x81 with F bit 0 set gives 0x40 | 0x80 =
        // 0xC0.
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        // B gets exactly the value that is later written back to memory.
        emulator.B = emulator.data;
        // The old bit 0 becomes flag bit 0; for 0x81 that is 1.
        var flags = (carry & 1);
        // Mask 0xA8 copies result bits 7, 5 and 3 into the same flag positions; for 0xC0 only bit
        // 7 survives, giving 0x80.
        flags |= emulator.data & 0xA8;
        // Inverting the set-bit count and keeping bit 0 yields 1 for an even count, placed at bit
        // 2; 0xC0 has two set bits, so bit 2 is set.
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        // BitCast turns the comparison into 0 or 1 without a branch, shifted to bit 6; 0xC0 is
        // nonzero, so nothing is added.
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        // Bits 4 and 1 are never set in flags, so storing it clears them in F. The worked value
        // ends as 0x01 | 0x80 | 0x04 = 0x85.
        emulator.F = (byte)flags;
        // The write carries the rotated value, not the fetched one, to the address that was read.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // Every method in this group returns the result of this same call with true and 9, so they
        // all report identically.
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotate as the B form, with C as the register copy. Example: 0x01 with F bit 0 clear
    /// gives 0x00, so flag bits 0, 2 and 6 are set and F becomes 0x45.
    /// </summary>
    private static int RR_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        emulator.C = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotate with the copy going to D. Example: 0xFE with F bit 0 set gives 0x7F | 0x80 =
    /// 0xFF with carry 0; all three masked bits pass and eight set bits count as even, so F becomes
    /// 0xAC.
    /// </summary>
    private static int RR_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        emulator.D = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotate with the copy going to E. Example: 0x10 with F bit 0 clear gives 0x08; bit 3 of
    /// the result reaches flag bit 3, one set bit is odd, so F becomes 0x08.
    /// </summary>
    private static int RR_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        emulator.E = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotate with the copy going to H. H plays no part in the address, which is taken from IY
    /// before H changes. Example: 0x20 with F bit 0 set gives 0x90 and F 0x84.
    /// </summary>
    private static int RR_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        emulator.H = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotate with the copy going to L. Example: 0x03 with F bit 0 clear gives 0x01; the
    /// shifted-out 1 sets carry and one set bit is odd, so F becomes 0x01.
    /// </summary>
    private static int RR_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        emulator.L = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Memory-only form of RR: the rotated byte goes to memory and the flags to F, but no register
    /// receives it. Apart from that it matches the register forms step for step, including the old
    /// F bit 0 entering bit 7.
    /// </summary>
    private static int RR_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotate with the copy going to A. Example: 0x00 with F bit 0 set gives 0x80, so the
    /// incoming carry alone makes a zero byte nonzero; F becomes 0x80.
    /// </summary>
    private static int RR_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        emulator.A = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLA with a copy to B moves every bit up one, puts 0 in bit 0 and sends the old bit 7 to flag
    /// bit 0. Unlike RR, the old F is not read, so the result depends only on the fetched byte.
    /// </summary>
    private static int SLA_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        // The compound shift on a byte truncates back to 8 bits, dropping the old bit 7; 0x81
        // becomes 0x02.
        emulator.data <<= 1;
        emulator.B = emulator.data;
        // For 0x02 none of bits 7, 5 or 3 are set, so flags starts at 0.
        var flags = ((emulator.data & 0xA8));
        // Shift binds tighter than &, so this is (carry >> 7) & 1, the old bit 7; for 0x81 that is
        // 1.
        flags |= carry >> 7 & 1;
        // Parity and zero follow the rule used for RR; 0x02 has one set bit and is nonzero, so
        // neither is set.
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        // For a fetched 0x81 the stored flags are 0x01.
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to C. Example: 0x80 becomes 0x00 with carry 1; zero and even
    /// parity add bits 6 and 2, so F becomes 0x45.
    /// </summary>
    private static int SLA_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data <<= 1;
        emulator.C = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to D. Example: 0x40 becomes 0x80 with carry 0; bit 7 is
    /// copied and one set bit is odd, so F becomes 0x80.
    /// </summary>
    private static int SLA_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data <<= 1;
        emulator.D = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to E. Example: 0x14 becomes 0x28; bits 5 and 3 pass the mask
    /// and two set bits are even, so F becomes 0x2C.
    /// </summary>
    private static int SLA_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data <<= 1;
        emulator.E = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to H. Example: 0xFF becomes 0xFE with carry 1; 0xFE masked
    /// gives 0xA8 and seven set bits are odd, so F becomes 0xA9.
    /// </summary>
    private static int SLA_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data <<= 1;
        emulator.H = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to L. Example: 0x00 stays 0x00 with carry 0, so only the zero
    /// and parity bits are set and F becomes 0x44.
    /// </summary>
    private static int SLA_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data <<= 1;
        emulator.L = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Memory-only form of SLA. Because bit 0 always receives 0, the byte written back is always
    /// even.
    /// </summary>
    private static int SLA_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data <<= 1;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to A. Example: 0xC0 becomes 0x80 with carry 1; bit 7 is
    /// copied and one set bit is odd, so F becomes 0x81.
    /// </summary>
    private static int SLA_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data <<= 1;
        emulator.A = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SRA with a copy to B shifts right while keeping bit 7, so a byte with bit 7 set keeps it;
    /// the old bit 0 becomes flag bit 0.
    /// </summary>
    private static int SRA_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        // Both operands read the old data before assignment: the shift drops bit 0 and the OR
        // restores the original bit 7. 0x81 becomes 0x40 | 0x80 = 0xC0, while 0x7F becomes 0x3F.
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        emulator.B = emulator.data;
        // The old bit 0 is the only source of flag bit 0; the previous F does not take part.
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        // For a fetched 0x81 the result 0xC0 gives F = 0x01 | 0x80 | 0x04 = 0x85.
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to C. Example: 0xFF stays 0xFF with carry 1, so repeated SRA
    /// never changes it; F becomes 0xAD.
    /// </summary>
    private static int SRA_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        emulator.C = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to D. Example: 0x01 becomes 0x00 with carry 1, so the zero
    /// and parity bits are also set and F becomes 0x45.
    /// </summary>
    private static int SRA_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        emulator.D = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to E. Example: 0x80 becomes 0xC0 with carry 0; two set bits
    /// are even, so F becomes 0x84.
    /// </summary>
    private static int SRA_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        emulator.E = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to H. Example: 0x28 becomes 0x14; no masked bit passes, two
    /// set bits are even, so F becomes 0x04.
    /// </summary>
    private static int SRA_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        emulator.H = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to L. Example: 0x50 becomes 0x28; bits 5 and 3 pass and two
    /// set bits are even, so F becomes 0x2C.
    /// </summary>
    private static int SRA_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        emulator.L = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Memory-only form of SRA; F and the byte at the effective address change, but no register
    /// does.
    /// </summary>
    private static int SRA_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to A. Example: 0x02 becomes 0x01 with carry 0; nothing passes
    /// the mask and one set bit is odd, so F becomes 0x00.
    /// </summary>
    private static int SRA_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 0x80));
        emulator.A = emulator.data;
        var flags = (carry & 1);
        flags |= emulator.data & 0xA8;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// SLL with a copy to B shifts left like SLA but puts 1 into bit 0; the old bit 7 becomes flag
    /// bit 0.
    /// </summary>
    private static int SLL_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        // The sum is formed in int and the byte cast drops bit 8, so 0x80 gives 0x101 and then
        // 0x01. Result bit 0 is always 1, so the zero test below can never set bit 6.
        emulator.data = (byte)((emulator.data << 1) + 1);
        emulator.B = emulator.data;
        var flags = ((emulator.data & 0xA8));
        // For 0x80 the old bit 7 is 1, and with no masked bits and one set bit in 0x01, F becomes
        // 0x01.
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to C. Example: 0x00 becomes 0x01 with carry 0; one set bit is
    /// odd, so F becomes 0x00.
    /// </summary>
    private static int SLL_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data << 1) + 1);
        emulator.C = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to D. Example: 0x7F becomes 0xFF with carry 0; the mask
    /// passes 0xA8 and eight set bits are even, so F becomes 0xAC.
    /// </summary>
    private static int SLL_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data << 1) + 1);
        emulator.D = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to E. Example: 0xFF stays 0xFF, but the old bit 7 sets carry,
    /// so F becomes 0xAD.
    /// </summary>
    private static int SLL_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data << 1) + 1);
        emulator.E = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to H. Example: 0x12 becomes 0x25; bit 5 passes and three set
    /// bits are odd, so F becomes 0x20.
    /// </summary>
    private static int SLL_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data << 1) + 1);
        emulator.H = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to L. Example: 0x44 becomes 0x89; bits 7 and 3 pass and three
    /// set bits are odd, so F becomes 0x88.
    /// </summary>
    private static int SLL_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data << 1) + 1);
        emulator.L = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Memory-only form of SLL; because bit 0 is forced to 1, the byte written back is always odd
    /// and flag bit 6 always ends clear.
    /// </summary>
    private static int SLL_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data << 1) + 1);
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same shift with the copy going to A. Example: 0xC3 gives 0x187, truncated to 0x87 with carry
    /// 1; bit 7 passes and four set bits are even, so F becomes 0x85.
    /// </summary>
    private static int SLL_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler: IZ80BusHandler,
    allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var carry = emulator.data;
        emulator.data = (byte)((emulator.data << 1) + 1);
        emulator.A = emulator.data;
        var flags = ((emulator.data & 0xA8));
        flags |= carry >> 7 & 1;
        flags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data == 0)) << 6;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }
}
