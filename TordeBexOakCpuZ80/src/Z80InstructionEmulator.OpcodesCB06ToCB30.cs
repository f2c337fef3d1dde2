/*
 * Implements the Z80 rotate and shift instructions RLC, RRC, RL, RR, SLA, SRA and SLL. Each works
 * on one of B, C, D, E, H, L, A or the byte addressed by HL. Every handler first stores
 * OpcodeStepTableNoPrefix into opcodeStepTable. It then computes the new value, rebuilds F
 * entirely from that value and the bit shifted out, and returns whatever CompleteInstruction
 * gives. The register forms touch only emulator fields. The HL forms latch HL into the shared
 * address field, ask the bus handler for a read, work on the shared data byte, then ask for a
 * write to the same address. Flags are formed the same way everywhere: bits 7, 5 and 3 copied from
 * the result, bit 6 set on zero, bit 2 set on even parity, bit 0 the shifted-out bit, and bits 4
 * and 1 cleared.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Rotates the byte at HL left circularly: the byte is read through the bus handler, rotated,
    /// flagged and written back to the same address. The ref parameter together with "allows ref
    /// struct" lets a ref struct handler be passed in and called in place.
    /// </summary>
    private static int RLC_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Puts the unprefixed step table back as the one in use; every handler here does this as
        // its first step.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Latching HL into address makes the read below and the write at the end use the same
        // location.
        emulator.address = emulator.HL;
        // The lines below use emulator.data as the operand supplied by this read request.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The byte before rotation is kept because the carry comes from its bit 7, which the
        // rotation moves into bit 0.
        var oldData = emulator.data;
        // Bit 7 wraps into bit 0, and the byte cast drops the bit pushed above bit 7. Example:
        // 0x81 gives 0x102 | 0x01 = 0x103, which casts to 0x03.
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        // 168 is 0xA8, so bits 7, 5 and 3 of the new flags are copied straight from the result;
        // for 0x03 this gives 0.
        var newFlags = emulator.data & 168;
        // The carry in bit 0 is the old bit 7; for 0x81 it is 1.
        newFlags |= oldData >> 7 & 1;
        // Bit 2 is set when the result has an even number of 1 bits. PopCount(0x03) is 2, and ~2
        // has its low bit set, so bit 2 becomes set; an odd count clears it.
        newFlags |= (~int.PopCount(emulator.data) & 1) << 2;
        // BitCast turns the comparison into 0 or 1, which is shifted into bit 6. For the input
        // 0x81 the flags end as 0x05.
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        // F is replaced outright, so bits 4 and 1, which are never set above, always come out
        // clear, and no earlier flag survives.
        emulator.F = (byte)newFlags;
        // The rotated byte goes back to the latched address only after F has been set.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // The memory forms pass 7 to CompleteInstruction where the register forms pass 0; the
        // returned int is handed back unchanged.
        return emulator.CompleteInstruction(true, 7);
    }
    
    /// <summary>
    /// Applies the same circular left rotate directly to A, with no bus requests. Example: A = 0x80
    /// becomes 0x01 with carry 1 and odd parity, so F = 0x01.
    /// </summary>
    private static int RLC_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A << 1) | (emulator.A >> 7));
        var newFlags = emulator.A & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.A) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Rotates B right circularly: bit 0 wraps into bit 7 and also becomes the carry. Example: B =
    /// 0x01 becomes 0x80; the sign bit is copied and the carry set, so F = 0x81.
    /// </summary>
    private static int RRC_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.B;
        // B << 7 can set bits above bit 7 (0xFF << 7 is 0x7F80); the byte cast drops them, so only
        // the old bit 0 lands in bit 7.
        emulator.B = (byte)((emulator.B >> 1) | (emulator.B << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.B & 168;
        newFlags |= (~int.PopCount(emulator.B) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Circular right rotate of C. Example: C = 0x02 becomes 0x01 with carry 0 and odd parity,
    /// leaving F = 0x00.
    /// </summary>
    private static int RRC_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.C;
        emulator.C = (byte)((emulator.C >> 1) | (emulator.C << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.C & 168;
        newFlags |= (~int.PopCount(emulator.C) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Circular right rotate of D. Example: D = 0x00 stays 0x00 with carry 0; zero and even parity
    /// give F = 0x44.
    /// </summary>
    private static int RRC_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.D;
        emulator.D = (byte)((emulator.D >> 1) | (emulator.D << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.D & 168;
        newFlags |= (~int.PopCount(emulator.D) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Circular right rotate of E. Example: E = 0xFF stays 0xFF with carry 1; 0xA8 from the mask,
    /// parity 8 (even) and carry give F = 0xAD.
    /// </summary>
    private static int RRC_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.E;
        emulator.E = (byte)((emulator.E >> 1) | (emulator.E << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.E & 168;
        newFlags |= (~int.PopCount(emulator.E) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Circular right rotate of H. Example: H = 0x11 becomes 0x88 with carry 1; mask bits 0x88,
    /// even parity and carry give F = 0x8D.
    /// </summary>
    private static int RRC_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.H;
        emulator.H = (byte)((emulator.H >> 1) | (emulator.H << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.H & 168;
        newFlags |= (~int.PopCount(emulator.H) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Circular right rotate of L. Example: L = 0x10 becomes 0x08 with carry 0, and bit 3 of the
    /// result is copied, so F = 0x08.
    /// </summary>
    private static int RRC_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.L;
        emulator.L = (byte)((emulator.L >> 1) | (emulator.L << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.L & 168;
        newFlags |= (~int.PopCount(emulator.L) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Memory form of the circular right rotate, using the same read, modify, write order as
    /// RLC_HL. Example: a byte 0x03 becomes 0x81 with carry 1 and even parity, so F = 0x85.
    /// </summary>
    private static int RRC_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data << 7));
        var newFlags = oldData & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~int.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
        // The bus handler receives the rotated value; F was already written.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 7);
    }
    
    /// <summary>
    /// Circular right rotate of A. Example: A = 0x40 becomes 0x20 with carry 0; bit 5 is copied, so
    /// F = 0x20.
    /// </summary>
    private static int RRC_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) | (emulator.A << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.A & 168;
        newFlags |= (~int.PopCount(emulator.A) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Rotates B left through the carry, acting as a 9-bit rotate: the old carry from F enters bit
    /// 0 and the old bit 7 becomes the new carry.
    /// </summary>
    private static int RL_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.B;
        // F is read here, before it is overwritten below, so the incoming bit is the carry left by
        // the previous instruction. Example: B = 0x80 with carry set gives 0x01 with carry 1, so F
        // = 0x01.
        emulator.B = (byte)((emulator.B << 1) | (emulator.F & 1));
        var newFlags = emulator.B & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.B) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left rotate of C through carry. Example: C = 0x40 with carry clear gives 0x80 with carry 0
    /// and odd parity, so F = 0x80.
    /// </summary>
    private static int RL_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.C;
        emulator.C = (byte)((emulator.C << 1) | (emulator.F & 1));
        var newFlags = emulator.C & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.C) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left rotate of D through carry. Example: D = 0x00 with carry set gives 0x01, so the zero bit
    /// ends clear and F = 0x00.
    /// </summary>
    private static int RL_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.D;
        emulator.D = (byte)((emulator.D << 1) | (emulator.F & 1));
        var newFlags = emulator.D & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.D) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left rotate of E through carry. Example: E = 0x80 with carry clear gives 0x00 with carry 1;
    /// zero and even parity give F = 0x45.
    /// </summary>
    private static int RL_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.E;
        emulator.E = (byte)((emulator.E << 1) | (emulator.F & 1));
        var newFlags = emulator.E & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.E) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left rotate of H through carry. Example: H = 0x55 with carry clear gives 0xAA; mask 0xA8 and
    /// even parity give F = 0xAC.
    /// </summary>
    private static int RL_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.H;
        emulator.H = (byte)((emulator.H << 1) | (emulator.F & 1));
        var newFlags = emulator.H & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.H) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left rotate of L through carry. Example: L = 0xFF with carry clear gives 0xFE with carry 1;
    /// seven 1 bits make parity odd, so F = 0xA9.
    /// </summary>
    private static int RL_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.L;
        emulator.L = (byte)((emulator.L << 1) | (emulator.F & 1));
        var newFlags = emulator.L & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.L) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Memory form of the left rotate through carry. Example: a byte 0x7F with carry set becomes
    /// 0xFF with carry 0, so F = 0xAC.
    /// </summary>
    private static int RL_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldData = emulator.data;
        // The carry used here is taken from F before the read result is modified, and F is not
        // replaced until the flags are built.
        emulator.data = (byte)((emulator.data << 1) | (emulator.F & 1));
        var newFlags = emulator.data & 168;
        newFlags |= oldData >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 7);
    }
    
    /// <summary>
    /// Left rotate of A through carry. Example: A = 0x01 with carry set gives 0x03 with even
    /// parity, so F = 0x04.
    /// </summary>
    private static int RL_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A << 1) | (emulator.F & 1));
        var newFlags = emulator.A & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.A) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Rotates B right through the carry: the old carry enters bit 7 and the old bit 0 becomes the
    /// new carry.
    /// </summary>
    private static int RR_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.B;
        // (F & 1) << 7 moves the incoming carry into bit 7, reading F before it is replaced.
        // Example: B = 0x01 with carry clear gives 0x00 with carry 1, so F = 0x45.
        emulator.B = (byte)((emulator.B >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.B & 168;
        newFlags |= (~int.PopCount(emulator.B) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Right rotate of C through carry. Example: C = 0x00 with carry set gives 0x80 with carry 0,
    /// so F = 0x80.
    /// </summary>
    private static int RR_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.C;
        emulator.C = (byte)((emulator.C >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.C & 168;
        newFlags |= (~int.PopCount(emulator.C) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Right rotate of D through carry. Example: D = 0xFF with carry clear gives 0x7F with carry 1;
    /// mask 0x28 and odd parity give F = 0x29.
    /// </summary>
    private static int RR_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.D;
        emulator.D = (byte)((emulator.D >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.D & 168;
        newFlags |= (~int.PopCount(emulator.D) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Right rotate of E through carry. Example: E = 0x02 with carry set gives 0x81 with carry 0
    /// and even parity, so F = 0x84.
    /// </summary>
    private static int RR_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.E;
        emulator.E = (byte)((emulator.E >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.E & 168;
        newFlags |= (~int.PopCount(emulator.E) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Right rotate of H through carry. Example: H = 0x11 with carry set gives 0x88 with carry 1,
    /// so F = 0x8D.
    /// </summary>
    private static int RR_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.H;
        emulator.H = (byte)((emulator.H >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.H & 168;
        newFlags |= (~int.PopCount(emulator.H) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Right rotate of L through carry. Example: L = 0x03 with carry clear gives 0x01 with carry 1,
    /// so F = 0x01.
    /// </summary>
    private static int RR_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.L;
        emulator.L = (byte)((emulator.L >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.L & 168;
        newFlags |= (~int.PopCount(emulator.L) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Memory form of the right rotate through carry. Example: a byte 0xFE with carry set becomes
    /// 0xFF with carry 0, so F = 0xAC.
    /// </summary>
    private static int RR_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldData & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~int.PopCount(emulator.data) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 7);
    }
    
    /// <summary>
    /// Right rotate of A through carry. Example: A = 0x81 with carry set gives 0xC0 with carry 1
    /// and even parity, so F = 0x85.
    /// </summary>
    private static int RR_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) | ((emulator.F & 1) << 7));
        var newFlags = oldA & 1;
        newFlags |= emulator.A & 168;
        newFlags |= (~int.PopCount(emulator.A) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Shifts B left, filling bit 0 with 0; the old bit 7 becomes the carry and the previous carry
    /// is ignored.
    /// </summary>
    private static int SLA_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.B;
        // The compound shift converts the result back to the register width, dropping the old bit
        // 7. Example: B = 0x80 becomes 0x00, so F = 0x45.
        emulator.B <<= 1;
        var newFlags = emulator.B & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.B) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left shift of C. Example: C = 0xC0 gives 0x80 with carry 1 and odd parity, so F = 0x81.
    /// </summary>
    private static int SLA_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.C;
        emulator.C <<= 1;
        var newFlags = emulator.C & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.C) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left shift of D. Example: D = 0x14 gives 0x28; bits 5 and 3 are copied and parity is even,
    /// so F = 0x2C.
    /// </summary>
    private static int SLA_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.D;
        emulator.D <<= 1;
        var newFlags = emulator.D & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.D) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left shift of E. Example: E = 0x01 gives 0x02 with carry 0 and odd parity, so F = 0x00.
    /// </summary>
    private static int SLA_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.E;
        emulator.E <<= 1;
        var newFlags = emulator.E & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.E) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left shift of H. Example: H = 0xFF gives 0xFE with carry 1, so F = 0xA9.
    /// </summary>
    private static int SLA_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.H;
        emulator.H <<= 1;
        var newFlags = emulator.H & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.H) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Left shift of L. Example: L = 0x00 stays 0x00 with carry 0; zero and even parity give F =
    /// 0x44.
    /// </summary>
    private static int SLA_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.L;
        emulator.L <<= 1;
        var newFlags = emulator.L & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.L) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Memory form of the left shift. Example: a byte 0x81 becomes 0x02 with carry 1 and odd
    /// parity, so F = 0x01.
    /// </summary>
    private static int SLA_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldData = emulator.data;
        emulator.data <<= 1;
        var newFlags = emulator.data & 168;
        newFlags |= oldData >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.data) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 7);
    }
    
    /// <summary>
    /// Left shift of A. Example: A = 0x40 gives 0x80 with carry 0, so F = 0x80.
    /// </summary>
    private static int SLA_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A <<= 1;
        var newFlags = emulator.A & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.A) & 1) << 2; 
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Shifts B right while keeping bit 7, so the sign of the byte read as signed is preserved; the
    /// old bit 0 becomes the carry.
    /// </summary>
    private static int SRA_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.B;
        // B & 128 puts the old bit 7 back after the logical shift. Example: B = 0x81 gives 0x40 |
        // 0x80 = 0xC0 with carry 1, so F = 0x85.
        emulator.B = (byte)((emulator.B >> 1) | (emulator.B & 128));
        var newFlags = oldA & 1;
        newFlags |= emulator.B & 168;
        newFlags |= (~int.PopCount(emulator.B) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Sign-keeping right shift of C. Example: C = 0x01 gives 0x00 with carry 1, so F = 0x45.
    /// </summary>
    private static int SRA_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.C;
        emulator.C = (byte)((emulator.C >> 1) | (emulator.C & 128));
        var newFlags = oldA & 1;
        newFlags |= emulator.C & 168;
        newFlags |= (~int.PopCount(emulator.C) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Sign-keeping right shift of D. Example: D = 0x80 gives 0xC0 with carry 0 and even parity, so
    /// F = 0x84.
    /// </summary>
    private static int SRA_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.D;
        emulator.D = (byte)((emulator.D >> 1) | (emulator.D & 128));
        var newFlags = oldA & 1;
        newFlags |= emulator.D & 168;
        newFlags |= (~int.PopCount(emulator.D) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Sign-keeping right shift of E. Example: E = 0xFF stays 0xFF with carry 1, so F = 0xAD, and
    /// repeating the shift leaves it unchanged.
    /// </summary>
    private static int SRA_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.E;
        emulator.E = (byte)((emulator.E >> 1) | (emulator.E & 128));
        var newFlags = oldA & 1;
        newFlags |= emulator.E & 168;
        newFlags |= (~int.PopCount(emulator.E) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Sign-keeping right shift of H. Example: H = 0x7E gives 0x3F; mask 0x28 and six 1 bits give F
    /// = 0x2C.
    /// </summary>
    private static int SRA_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.H;
        emulator.H = (byte)((emulator.H >> 1) | (emulator.H & 128));
        var newFlags = oldA & 1;
        newFlags |= emulator.H & 168;
        newFlags |= (~int.PopCount(emulator.H) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Sign-keeping right shift of L. Example: L = 0x02 gives 0x01 with carry 0, so F = 0x00.
    /// </summary>
    private static int SRA_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.L;
        emulator.L = (byte)((emulator.L >> 1) | (emulator.L & 128));
        var newFlags = oldA & 1;
        newFlags |= emulator.L & 168;
        newFlags |= (~int.PopCount(emulator.L) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Memory form of the sign-keeping right shift. Example: a byte 0x90 becomes 0xC8 with carry 0;
    /// mask 0x88 and three 1 bits give F = 0x88.
    /// </summary>
    private static int SRA_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data & 128));
        var newFlags = oldData & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~int.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 7);
    }
    
    /// <summary>
    /// Sign-keeping right shift of A. Example: A = 0x03 gives 0x01 with carry 1, so F = 0x01.
    /// </summary>
    private static int SRA_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) | (emulator.A & 128));
        var newFlags = oldA & 1;
        newFlags |= emulator.A & 168;
        newFlags |= (~int.PopCount(emulator.A) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
    
    /// <summary>
    /// Shifts B left with a 1 fed into bit 0; the old bit 7 becomes the carry.
    /// </summary>
    private static int SLL_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.B;
        // Setting bit 0 makes the result always non-zero. Example: B = 0x80 becomes 0x01 with
        // carry 1, so F = 0x01.
        emulator.B = (byte)((emulator.B << 1) | 1);
        var newFlags = emulator.B & 168;
        newFlags |= oldA >> 7 & 1;
        newFlags |= (~int.PopCount(emulator.B) & 1) << 2;
        // Because bit 0 was just set, this comparison is never true here, and bit 6 always ends
        // clear.
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        emulator.F = (byte)newFlags;
        return emulator.CompleteInstruction(true, 0);
    }
}
