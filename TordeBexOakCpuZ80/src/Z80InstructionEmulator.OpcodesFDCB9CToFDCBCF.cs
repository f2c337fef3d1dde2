/*
 * Carries out a read-modify-write on one bit of the byte at IY plus a signed 8-bit displacement:
 * each method clears one of bits 3 to 7 (RES) or sets bit 0 or 1 (SET). Each method works the same
 * way. It builds the effective address from IY and the latch byte, stores it in WZ and address,
 * and requests a memory read from the bus handler. It then changes emulator.data with a constant
 * AND or OR mask, may copy the result into one of B, C, D, E, H, L or A, and requests a memory
 * write of that same byte. It finishes through CompleteInstruction. The shared fields latch, data,
 * address and WZ carry the values between these steps, so the steps must run in this order: read,
 * then mask, then write.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

// ReSharper disable InconsistentNaming
public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Clears bit 3 of the byte at IY+d and leaves the result both in memory and in H. THandler may
    /// be a ref struct, and it is passed by ref, so any state the handler changes during the two
    /// bus calls stays in the caller's instance.
    /// </summary>
    private static int RES_0x03_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Casting latch to sbyte makes bytes 0x80 to 0xFF count backwards. For example, IY 0x4000
        // with latch 0xFE gives 0x3FFE. The unchecked ushort cast wraps the sum, so IY 0xFFFF with
        // latch 0x01 gives 0x0000 instead of throwing.
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        // The bus calls take address, while WZ keeps the same effective address after the
        // instruction ends.
        emulator.address = emulator.WZ;
        // The read request has to come first, because the next step masks whatever emulator.data
        // holds once the handler returns.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 247 is 0b11110111, so only bit 3 is cleared. For example, 0x3C becomes 0x34, and 0x34
        // stays 0x34.
        emulator.data = unchecked((byte) (emulator.data & 247));
        // H is assigned before the write request, so the handler already sees the register holding
        // the byte it is asked to write.
        emulator.H = emulator.data;
        // The masked byte goes back to the same address it was read from, which completes the
        // read-modify-write.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Every method here passes the same two arguments, and the int it returns becomes this
        // method's result.
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Same sequence as the H form, but L gets the copy. For example, a byte 0xFF read from memory
    /// becomes 0xF7 in both memory and L.
    /// </summary>
    private static int RES_0x03_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // A negative displacement can wrap below zero: IY 0x0010 with latch 0x80 (-128) gives 0x10
        // - 0x80, which wraps to 0xFF90.
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 247));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Form with no register copy: only memory receives the cleared byte, and no general register
    /// is assigned in this body. For example, reading 0x08 writes back 0x00.
    /// </summary>
    private static int RES_0x03_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // A byte whose bit 3 is already clear is written back unchanged, but the write request is
        // still issued.
        emulator.data = unchecked((byte) (emulator.data & 247));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// A receives the result as well as memory. For example, 0xAA has bit 3 set and becomes 0xA2 in
    /// both.
    /// </summary>
    private static int RES_0x03_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 247));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// First of the bit 4 clears. The mask 239 is 0b11101111 and B gets the copy, so 0x10 becomes
    /// 0x00 in memory and B.
    /// </summary>
    private static int RES_0x04_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Applying the same AND twice gives the same byte, so running this instruction again on
        // the same address changes nothing more.
        emulator.data = unchecked((byte) (emulator.data & 239));
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 4 and copies the result to C. For example, 0x5F (0b01011111) becomes 0x4F.
    /// </summary>
    private static int RES_0x04_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 239));
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 4 and copies the result to D. The sbyte range limits the reachable addresses to
    /// IY-128 up to IY+127, so latch 0x7F with IY 0x1000 reaches 0x107F.
    /// </summary>
    private static int RES_0x04_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 239));
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 4 and copies the result to E. For example, 0xEF already has bit 4 clear and
    /// passes through as 0xEF.
    /// </summary>
    private static int RES_0x04_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 239));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 4 and copies the result to H. The previous value of H plays no part in the
    /// address, which comes only from IY and latch, so overwriting H here cannot affect this
    /// access.
    /// </summary>
    private static int RES_0x04_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 239));
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 4 and copies the result to L. As with H, the old L value is simply replaced by
    /// the masked byte.
    /// </summary>
    private static int RES_0x04_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 239));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Memory-only bit 4 clear. For example, 0xFF read becomes 0xEF written, and the general
    /// registers are not assigned.
    /// </summary>
    private static int RES_0x04_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 239));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 4 and copies the result to A. For example, 0x31 becomes 0x21, since 0x10 is the
    /// only bit removed.
    /// </summary>
    private static int RES_0x04_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 239));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// First of the bit 5 clears. The mask 223 is 0b11011111 and B gets the copy, so 0xE0 becomes
    /// 0xC0.
    /// </summary>
    private static int RES_0x05_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 5 and copies the result to C. For example, 0x7A (0b01111010) becomes 0x5A.
    /// </summary>
    private static int RES_0x05_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 5 and copies the result to D. With latch 0x00, the effective address is IY
    /// itself.
    /// </summary>
    private static int RES_0x05_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 5 and copies the result to E. For example, 0x1F has bit 5 clear and is written
    /// back as 0x1F.
    /// </summary>
    private static int RES_0x05_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 5 and copies the result to H. For example, a zero byte stays zero, and zero is
    /// still written to memory and H.
    /// </summary>
    private static int RES_0x05_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 5 and copies the result to L. For example, 0x20 becomes 0x00.
    /// </summary>
    private static int RES_0x05_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Memory-only bit 5 clear. For example, 0xFF becomes 0xDF at IY+d, and no register copy is
    /// made.
    /// </summary>
    private static int RES_0x05_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 5 and copies the result to A. For example, 0x3C (0b00111100) becomes 0x1C.
    /// </summary>
    private static int RES_0x05_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 223));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// First of the bit 6 clears. The mask 191 is 0b10111111 and B gets the copy, so 0xC3 becomes
    /// 0x83.
    /// </summary>
    private static int RES_0x06_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 6 and copies the result to C. For example, 0x7F becomes 0x3F.
    /// </summary>
    private static int RES_0x06_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 6 and copies the result to D. For example, 0x40 becomes 0x00.
    /// </summary>
    private static int RES_0x06_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 6 and copies the result to E. For example, 0xBF already has bit 6 clear and stays
    /// 0xBF.
    /// </summary>
    private static int RES_0x06_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 6 and copies the result to H. WZ is left holding IY+d, for example 0x2005 for IY
    /// 0x2000 and latch 0x05.
    /// </summary>
    private static int RES_0x06_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 6 and copies the result to L. For example, 0xFF becomes 0xBF.
    /// </summary>
    private static int RES_0x06_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Memory-only bit 6 clear. For example, 0x41 becomes 0x01 at the computed address.
    /// </summary>
    private static int RES_0x06_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 6 and copies the result to A. For example, 0x66 (0b01100110) becomes 0x26.
    /// </summary>
    private static int RES_0x06_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 191));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// First of the bit 7 clears. The mask 127 is 0b01111111, so every result falls in 0 to 127. B
    /// gets the copy, so 0xFF becomes 0x7F.
    /// </summary>
    private static int RES_0x07_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Removing the top bit means the stored byte, read as a signed value, is never negative.
        emulator.data = unchecked((byte) (emulator.data & 127));
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 7 and copies the result to C. For example, 0x9C becomes 0x1C.
    /// </summary>
    private static int RES_0x07_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 127));
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 7 and copies the result to D. For example, 0x80 becomes 0x00.
    /// </summary>
    private static int RES_0x07_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 127));
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 7 and copies the result to E. For example, 0x7E has bit 7 clear and is written
    /// back unchanged.
    /// </summary>
    private static int RES_0x07_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 127));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 7 and copies the result to H. For example, 0xC0 becomes 0x40.
    /// </summary>
    private static int RES_0x07_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 127));
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 7 and copies the result to L. For example, 0xAA becomes 0x2A.
    /// </summary>
    private static int RES_0x07_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 127));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Memory-only bit 7 clear. For example, 0x81 becomes 0x01.
    /// </summary>
    private static int RES_0x07_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 127));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Clears bit 7 and copies the result to A. For example, 0xF0 becomes 0x70.
    /// </summary>
    private static int RES_0x07_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data & 127));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// First of the SET forms: OR with 1 forces bit 0 on and B gets the copy. For example, 0x00
    /// becomes 0x01, and 0x01 stays 0x01.
    /// </summary>
    private static int SET_0x00_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // OR can only turn bits on, so unlike the AND masks above, the result is never smaller
        // than the byte that was read.
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 0 and copies the result to C. For example, 0xFE becomes 0xFF.
    /// </summary>
    private static int SET_0x00_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 0 and copies the result to D. For example, 0x10 becomes 0x11.
    /// </summary>
    private static int SET_0x00_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 0 and copies the result to E. For example, 0x7F already has bit 0 set and is
    /// written back unchanged.
    /// </summary>
    private static int SET_0x00_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 0 and copies the result to H. For example, 0x80 becomes 0x81.
    /// </summary>
    private static int SET_0x00_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 0 and copies the result to L. For example, 0x24 becomes 0x25.
    /// </summary>
    private static int SET_0x00_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Memory-only bit 0 set. For example, 0x00 is written back as 0x01, and no register copy is
    /// made.
    /// </summary>
    private static int SET_0x00_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 0 and copies the result to A. For example, 0x42 becomes 0x43.
    /// </summary>
    private static int SET_0x00_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// First of the bit 1 sets: OR with 2 (0b00000010), and B gets the copy. For example, 0x00
    /// becomes 0x02.
    /// </summary>
    private static int SET_0x01_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 1 and copies the result to C. For example, 0x81 becomes 0x83.
    /// </summary>
    private static int SET_0x01_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 1 and copies the result to D. For example, 0x0D becomes 0x0F.
    /// </summary>
    private static int SET_0x01_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 1 and copies the result to E. For example, 0xF0 becomes 0xF2.
    /// </summary>
    private static int SET_0x01_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 1 and copies the result to H. For example, 0x03 already has bit 1 set and stays
    /// 0x03.
    /// </summary>
    private static int SET_0x01_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 1 and copies the result to L. For example, 0x40 becomes 0x42.
    /// </summary>
    private static int SET_0x01_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Memory-only bit 1 set. For example, 0x02 is written back unchanged, yet the write request is
    /// still made.
    /// </summary>
    private static int SET_0x01_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
    /// <summary>
    /// Sets bit 1 and copies the result to A. For example, 0xFD (0b11111101) becomes 0xFF.
    /// </summary>
    private static int SET_0x01_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IY + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
}
