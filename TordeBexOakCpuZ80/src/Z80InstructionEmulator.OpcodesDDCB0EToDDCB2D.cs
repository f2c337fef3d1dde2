/*
 * Implements the rotate and shift operations on the memory byte at IX plus a signed displacement:
 * RRC, RL, RR, SLA and SRA, some of which also copy the result into A, B, C, D, E, H or L. Each
 * method follows the same fixed path. It forms the address from IX and the latch byte, asks the
 * bus handler for a memory read, transforms emulator.data, and rebuilds F from the result. It then
 * asks for a memory write of the new byte to the same address and finishes through
 * CompleteInstruction. The steps pass values to each other only through the emulator's fields WZ,
 * address and data, so the read must come before the transform and the write after it.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Rotates the memory byte at IX+d right by one place: bit 0 moves into bit 7 and also into the
    /// carry bit of F, and no register receives a copy. The handler is passed by ref, so any state
    /// it changes during the read and write callbacks stays in the caller's instance rather than in
    /// a copy. The allows ref struct constraint also lets that handler be a ref struct.
    /// </summary>
    private static int RRC_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // The latch byte is read as sbyte, so it acts as a displacement from -128 to +127, and the
        // sum is truncated to 16 bits, so it wraps around the address space. Example: IX = 0x1000
        // with latch 0xFE gives 0x1000 - 2 = 0x0FFE; IX = 0xFFFF with latch 0x01 gives 0x10000,
        // which wraps to 0x0000.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        // Both the read and the later write use address, so the byte is written back to the very
        // cell it came from; this method leaves WZ holding that same effective address.
        emulator.address = emulator.WZ;
        // Everything after this call treats emulator.data as the fetched byte, so the value must
        // be in emulator.data by the time the call returns.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RRC IX+d ===
        {
            // hold keeps the byte as read, because the carry comes from its bit 0 and
            // emulator.data is overwritten on the next line.
            byte hold = emulator.data;
            // Shifting right by one and ORing in the value shifted left by seven moves bit 0 to
            // bit 7; the shift by seven also produces bits above bit 7, which the byte cast
            // discards. Example: 0x81 becomes 0x40 | 0x80 = 0xC0.
            emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
            // f is built from zero rather than from the old F, so bits 4 and 1 always end up
            // cleared and only the bits set below survive; bit 0 takes the bit that rotated out.
            int f = hold & 1;
            // 168 is 0xA8, which keeps bits 7, 5 and 3 of the result in the same positions of f.
            f |= emulator.data & 168;
            // PopCount gives the number of set bits; complementing it and masking bit 0 yields 1
            // when that count is even, and the shift places it in bit 2. Example: 0xC0 has two set
            // bits, so bit 2 is set.
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            // BitCast turns true into 1 and false into 0 without a branch, and the shift places
            // that value in bit 6, so bit 6 is set only when the result is zero.
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            // For the read value 0x81, the result 0xC0 gives f = 0x01 | 0x80 | 0x04 = 0x85.
            emulator.F = (byte)f;
        }

        // Memory changes only through this request, which stores the transformed byte at the
        // address used for the read.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // The method returns whatever CompleteInstruction returns; every method in this file calls
        // it with the same arguments.
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotation and flags as the plain RRC method above, except that the rotated byte is also
    /// copied into A before it is written back, so A and the memory cell end up equal.
    /// </summary>
    private static int RRC_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RRC IX+d,A ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
            // A is assigned before the flags are rebuilt, which is harmless because the flag steps
            // read only data and hold.
            emulator.A = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Rotates the byte at IX+d left through the carry: the old carry enters bit 0 and old bit 7
    /// becomes the new carry. The result is also copied into B and written back to memory.
    /// </summary>
    private static int RL_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d,B ===
        {
            byte hold = emulator.data;
            // F & 1 is read here, before F is replaced at the end of the block, so it is the carry
            // left by the previous instruction. The left shift can produce a bit 8, which the byte
            // cast drops. Example: 0x80 with carry 0 gives 0x100 | 0, truncated to 0x00.
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            emulator.B = emulator.data;
            int f = emulator.data & 168;
            // The carry is hold's bit 7, the bit the shift pushed out of the byte. The order of
            // the OR steps does not matter, because each one fills separate bits of f.
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            // For 0x80 with carry 0, the result 0x00 gives f = 0x01 | 0x04 | 0x40 = 0x45, since
            // zero set bits count as an even number.
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same left rotation through carry as the B variant, with the result copied into C instead.
    /// </summary>
    private static int RL_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d,C ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            emulator.C = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotation through carry with the result copied into D; the incoming bit is bit 0 of F as
    /// it stood before this instruction.
    /// </summary>
    private static int RL_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d,D ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            emulator.D = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotation through carry with the result copied into E as well as written to memory.
    /// </summary>
    private static int RL_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d,E ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            emulator.E = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotation through carry with the result copied into H; the memory write that follows
    /// still uses address.
    /// </summary>
    private static int RL_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d,H ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            emulator.H = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotation through carry with the result copied into L as well as written to memory.
    /// </summary>
    private static int RL_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d,L ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            emulator.L = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotation through carry that changes only the memory byte and F; no register receives
    /// the result.
    /// </summary>
    private static int RL_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left rotation through carry with the result copied into A as well as written to memory.
    /// </summary>
    private static int RL_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RL IX+d,A ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
            emulator.A = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Rotates the byte at IX+d right through the carry: the old carry enters bit 7 and old bit 0
    /// becomes the new carry. The result is also copied into B and written back.
    /// </summary>
    private static int RR_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d,B ===
        {
            byte hold = emulator.data;
            // Bit 0 of F is moved to bit 7, and it is read before F is rebuilt below. Example:
            // 0x01 with carry 1 gives 0x00 | 0x80 = 0x80.
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            emulator.B = emulator.data;
            // The carry out is hold's bit 0, the bit shifted away. For the example, f = 0x01 |
            // 0x80 = 0x81; bit 2 stays clear because 0x80 has one set bit, an odd count.
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Right rotation through carry with the result copied into C as well as written to memory.
    /// </summary>
    private static int RR_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d,C ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            emulator.C = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Right rotation through carry with the result copied into D as well as written to memory.
    /// </summary>
    private static int RR_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d,D ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            emulator.D = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Right rotation through carry with the result copied into E as well as written to memory.
    /// </summary>
    private static int RR_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d,E ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            emulator.E = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Right rotation through carry with the result copied into H; the write-back still targets the
    /// address computed from IX.
    /// </summary>
    private static int RR_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d,H ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            emulator.H = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Right rotation through carry with the result copied into L as well as written to memory.
    /// </summary>
    private static int RR_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d,L ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            emulator.L = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Right rotation through carry that changes only the memory byte and F; no register receives
    /// the result.
    /// </summary>
    private static int RR_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Right rotation through carry with the result copied into A as well as written to memory.
    /// </summary>
    private static int RR_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === RR IX+d,A ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | (emulator.F & 1) << 7);
            emulator.A = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Shifts the byte at IX+d left by one with a zero entering bit 0, so the old carry is ignored.
    /// Old bit 7 becomes the carry, and the result is also copied into B and written back.
    /// </summary>
    private static int SLA_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d,B ===
        {
            byte hold = emulator.data;
            // The compound shift on a byte converts back to byte implicitly, dropping the bit
            // pushed out, and bit 0 always becomes 0. Example: 0xC1 becomes 0x82.
            emulator.data <<= 1;
            emulator.B = emulator.data;
            int f = emulator.data & 168;
            // The lost bit 7 is the carry. For 0xC1 the finished f is 0x80 | 0x04 (0x82 has two
            // set bits) | 0x01 = 0x85.
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left shift with zero fill, with the result copied into C as well as written to memory.
    /// </summary>
    private static int SLA_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d,C ===
        {
            byte hold = emulator.data;
            emulator.data <<= 1;
            emulator.C = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left shift with zero fill, with the result copied into D as well as written to memory.
    /// </summary>
    private static int SLA_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d,D ===
        {
            byte hold = emulator.data;
            emulator.data <<= 1;
            emulator.D = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left shift with zero fill, with the result copied into E as well as written to memory.
    /// </summary>
    private static int SLA_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d,E ===
        {
            byte hold = emulator.data;
            emulator.data <<= 1;
            emulator.E = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left shift with zero fill, with the result copied into H as well as written to memory.
    /// </summary>
    private static int SLA_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d,H ===
        {
            byte hold = emulator.data;
            emulator.data <<= 1;
            emulator.H = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left shift with zero fill, with the result copied into L as well as written to memory.
    /// </summary>
    private static int SLA_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d,L ===
        {
            byte hold = emulator.data;
            emulator.data <<= 1;
            emulator.L = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left shift with zero fill that changes only the memory byte and F; no register receives the
    /// result.
    /// </summary>
    private static int SLA_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d ===
        {
            byte hold = emulator.data;
            emulator.data <<= 1;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Left shift with zero fill, with the result copied into A as well as written to memory.
    /// </summary>
    private static int SLA_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SLA IX+d,A ===
        {
            byte hold = emulator.data;
            emulator.data <<= 1;
            emulator.A = emulator.data;
            int f = emulator.data & 168;
            f |= hold >> 7 & 1;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Shifts the byte at IX+d right by one while keeping bit 7 unchanged, so the value keeps its
    /// sign when read as signed. Old bit 0 becomes the carry, and the result is also copied into B
    /// and written back.
    /// </summary>
    private static int SRA_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SRA IX+d,B ===
        {
            byte hold = emulator.data;
            // Operator precedence makes this (data >> 1) | (data & 128), the shifted value with
            // the original bit 7 put back. Example: 0x81 becomes 0x40 | 0x80 = 0xC0, and 0x01
            // becomes 0x00.
            emulator.data = (byte)(emulator.data >> 1 | emulator.data & 128);
            emulator.B = emulator.data;
            // For 0x01 the result 0x00 with carry 1 gives f = 0x01 | 0x04 | 0x40 = 0x45; for 0x81
            // the result 0xC0 gives f = 0x85.
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Sign-keeping right shift, with the result copied into C as well as written to memory.
    /// </summary>
    private static int SRA_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SRA IX+d,C ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | emulator.data & 128);
            emulator.C = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Sign-keeping right shift, with the result copied into D as well as written to memory.
    /// </summary>
    private static int SRA_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SRA IX+d,D ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | emulator.data & 128);
            emulator.D = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Sign-keeping right shift, with the result copied into E as well as written to memory.
    /// </summary>
    private static int SRA_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SRA IX+d,E ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | emulator.data & 128);
            emulator.E = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Sign-keeping right shift, with the result copied into H as well as written to memory.
    /// </summary>
    private static int SRA_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SRA IX+d,H ===
        {
            byte hold = emulator.data;
            emulator.data = (byte)(emulator.data >> 1 | emulator.data & 128);
            emulator.H = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Sign-keeping right shift, with the result copied into L as well as written to memory.
    /// </summary>
    private static int SRA_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // === SRA IX+d,L ===
        {
            byte hold = emulator.data;
            // A negative byte stays negative here; for example 0xFF shifts to 0xFF, and its carry
            // is 1.
            emulator.data = (byte)(emulator.data >> 1 | emulator.data & 128);
            emulator.L = emulator.data;
            int f = hold & 1;
            f |= emulator.data & 168;
            f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
            f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
            emulator.F = (byte)f;
        }

        // The write sends the same byte that was just stored in L, so the register and the memory
        // cell match when the instruction completes.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 9);
    }
}
