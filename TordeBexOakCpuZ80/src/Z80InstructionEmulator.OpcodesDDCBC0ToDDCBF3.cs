/*
 * Sets one bit of the byte at IX plus a signed displacement for DD CB d opcodes C0 through F3.
 * Before any of these runs, DisplacementAndOpcodeRead has stored the displacement in latch, picked
 * the handler from OpcodeStepTableDDCB and put the unprefixed table back, and it adds its own 6
 * T-states to the handler's result. Each handler puts the address in WZ and address, requests a
 * read, ORs in 1 shifted left by the bit number, may copy the byte to a register, requests a write
 * to the same address and returns through CompleteInstruction. The bit is (opcode >> 3) & 7 and
 * the register the low three bits.
 */
namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// SET b,(IX+d) and its undocumented register-copy forms for DD CB d C0..F3, the twins of the
    /// SET b,(IY+d) handlers: the byte at IX+d gets the bit set, is copied to the named register and
    /// written back, and F is left as it was.
    /// </summary>
    private static int SET_0x00_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // latch holds the displacement byte read before the opcode. The sbyte cast gives
        // -128..127, so IX = 0x8000 with latch = 0xFE addresses 0x7FFE.
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        // The read and the write both use address, and WZ still holds the same address when the
        // handler returns.
        emulator.address = emulator.WZ;
        // The bus handler gets a read request at address; the lines after it take data as the byte
        // found there.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Mask 1 sets bit 0, so 0x40 becomes 0x41. A byte whose bit 0 is already set comes out
        // unchanged.
        emulator.data = unchecked((byte) (emulator.data | 1));
        // This is DD CB d C0: low opcode bits 000 name B, which takes the new byte before the
        // write is requested.
        emulator.B = emulator.data;
        // The updated byte goes back to the same address it was read from.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Every handler in this group passes false and 9 here; DisplacementAndOpcodeRead adds what
        // this returns to its own 6.
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C1: the same as C0, with the new byte copied to C.
    /// </summary>
    private static int SET_0x00_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // IX = 0xFFFF with latch = 0x01 sums to 0x10000, and the unchecked ushort cast keeps
        // 0x0000, so the address wraps to the bottom of memory.
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        // C is overwritten whatever it held, though it plays no part in the address.
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C2: bit 0, with the new byte copied to D.
    /// </summary>
    private static int SET_0x00_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // latch = 0x80 is -128 as an sbyte, so IX = 0x1000 addresses 0x0F80.
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        // D gets the byte with bit 0 already set, the same value the write sends.
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C3: bit 0, with the new byte copied to E.
    /// </summary>
    private static int SET_0x00_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The OR only adds a bit, so the result always fits in the byte: 0xFE becomes 0xFF.
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C4: the copy goes to H itself, and IX is left as it was.
    /// </summary>
    private static int SET_0x00_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        // Of the registers, only H changes; IX still holds the base of the address.
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C5: the copy goes to L itself, and IX is not touched.
    /// </summary>
    private static int SET_0x00_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        // PC is not moved here; DisplacementAndOpcodeRead already stepped it past d and the
        // opcode.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C6, the plain SET 0,(IX+d). Opcode bits 110 mean memory only, so IndexedBitName
    /// gives this name no register suffix.
    /// </summary>
    private static int SET_0x00_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        // With no register copy, the write follows the OR directly and no register changes.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C7: low bits 111 name A, which takes the new byte.
    /// </summary>
    private static int SET_0x00_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 1));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C8: (0xC8 &gt;&gt; 3) &amp; 7 = 1, so bit 1 is set and the byte is copied to B.
    /// </summary>
    private static int SET_0x01_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Mask 2 is 1 << 1, so 0x01 becomes 0x03.
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d C9: bit 1, with the byte copied to C.
    /// </summary>
    private static int SET_0x01_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // IX = 0x0005 with latch = 0xFB (-5) gives 0x0000; the sum is exactly zero, with no wrap.
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d CA: bit 1, with the byte copied to D.
    /// </summary>
    private static int SET_0x01_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xFD | 2 = 0xFF, which D and memory both receive.
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d CB: bit 1, copied to E. This opcode byte equals the CB prefix, but here it is only
    /// an index into OpcodeStepTableDDCB.
    /// </summary>
    private static int SET_0x01_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d CC: bit 1, with the byte copied to H.
    /// </summary>
    private static int SET_0x01_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x10 | 2 = 0x12; bits already set in the byte are kept.
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d CD: bit 1, with the byte copied to L.
    /// </summary>
    private static int SET_0x01_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d CE, the plain SET 1,(IX+d): only memory changes.
    /// </summary>
    private static int SET_0x01_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // data keeps the written byte after the handler returns, here with bit 1 set.
        emulator.data = unchecked((byte) (emulator.data | 2));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d CF: bit 1, with the byte copied to A.
    /// </summary>
    private static int SET_0x01_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = unchecked((ushort) (emulator.IX + unchecked((sbyte) emulator.latch)));
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x80 | 2 = 0x82, which A then holds.
        emulator.data = unchecked((byte) (emulator.data | 2));
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D0: (0xD0 &gt;&gt; 3) &amp; 7 = 2, so the mask is 4 and the copy goes to B.
    /// </summary>
    private static int SET_0x02_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // The address is formed as in the unchecked forms above: IX = 0x2000 gives 0x2010 with
        // latch = 0x10 and 0x1FF0 with latch = 0xF0.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The compound |= narrows back to byte without a cast, so 0xF0 becomes 0xF4.
        emulator.data |= 4;
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D1: bit 2, with the byte copied to C.
    /// </summary>
    private static int SET_0x02_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x03 | 4 = 0x07.
        emulator.data |= 4;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D2: bit 2, with the byte copied to D.
    /// </summary>
    private static int SET_0x02_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 4;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D3: bit 2, with the byte copied to E.
    /// </summary>
    private static int SET_0x02_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // A byte of 0x04 already has bit 2 set, so E and memory get 0x04 again.
        emulator.data |= 4;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D4: bit 2, copied to H; IX and its displacement are left as they were.
    /// </summary>
    private static int SET_0x02_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 4;
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D5: bit 2, copied to L; IX and its displacement are left as they were.
    /// </summary>
    private static int SET_0x02_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 4;
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D6, the plain SET 2,(IX+d): only memory changes.
    /// </summary>
    private static int SET_0x02_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x00 | 4 = 0x04 goes back to memory and no register receives it.
        emulator.data |= 4;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D7: bit 2, with the byte copied to A.
    /// </summary>
    private static int SET_0x02_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 4;
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D8: (0xD8 &gt;&gt; 3) &amp; 7 = 3, so the mask is 8 and the copy goes to B.
    /// </summary>
    private static int SET_0x03_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x07 | 8 = 0x0F.
        emulator.data |= 8;
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d D9: bit 3, with the byte copied to C.
    /// </summary>
    private static int SET_0x03_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        // The address comes from WZ just set, so the read and the write below hit the same byte.
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 8;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d DA: bit 3, with the byte copied to D.
    /// </summary>
    private static int SET_0x03_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 8;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d DB: bit 3, with the byte copied to E.
    /// </summary>
    private static int SET_0x03_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 8;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d DC: bit 3, with the byte copied to H.
    /// </summary>
    private static int SET_0x03_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 8;
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d DD: bit 3, copied to L. This opcode byte equals the DD prefix but only indexes
    /// OpcodeStepTableDDCB here.
    /// </summary>
    private static int SET_0x03_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 8;
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d DE, the plain SET 3,(IX+d): only memory changes.
    /// </summary>
    private static int SET_0x03_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 8;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d DF: bit 3, with the byte copied to A.
    /// </summary>
    private static int SET_0x03_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0xF7 | 8 = 0xFF.
        emulator.data |= 8;
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E0: (0xE0 &gt;&gt; 3) &amp; 7 = 4, so the mask is 16 and the copy goes to B.
    /// </summary>
    private static int SET_0x04_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x0F | 16 = 0x1F.
        emulator.data |= 16;
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E1: bit 4, with the byte copied to C.
    /// </summary>
    private static int SET_0x04_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E2: bit 4, with the byte copied to D.
    /// </summary>
    private static int SET_0x04_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // IX = 0x3000 with latch = 0x7F, the largest positive displacement, gives 0x307F.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E3: bit 4, with the byte copied to E.
    /// </summary>
    private static int SET_0x04_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E4: bit 4, with the byte copied to H.
    /// </summary>
    private static int SET_0x04_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E5: bit 4, with the byte copied to L.
    /// </summary>
    private static int SET_0x04_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E6, the plain SET 4,(IX+d): only memory changes.
    /// </summary>
    private static int SET_0x04_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E7: bit 4, with the byte copied to A.
    /// </summary>
    private static int SET_0x04_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E8: (0xE8 &gt;&gt; 3) &amp; 7 = 5, so the mask is 32 and the copy goes to B.
    /// </summary>
    private static int SET_0x05_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x1F | 32 = 0x3F.
        emulator.data |= 32;
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d E9: bit 5, with the byte copied to C.
    /// </summary>
    private static int SET_0x05_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d EA: bit 5, with the byte copied to D.
    /// </summary>
    private static int SET_0x05_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d EB: bit 5, with the byte copied to E.
    /// </summary>
    private static int SET_0x05_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d EC: bit 5, with the byte copied to H.
    /// </summary>
    private static int SET_0x05_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        emulator.H = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d ED: bit 5, copied to L. This opcode byte equals the ED prefix but only indexes
    /// OpcodeStepTableDDCB here.
    /// </summary>
    private static int SET_0x05_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        emulator.L = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d EE, the plain SET 5,(IX+d): only memory changes.
    /// </summary>
    private static int SET_0x05_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d EF: bit 5, with the byte copied to A.
    /// </summary>
    private static int SET_0x05_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        emulator.A = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d F0: (0xF0 &gt;&gt; 3) &amp; 7 = 6, so the mask is 64 and the copy goes to B.
    /// </summary>
    private static int SET_0x06_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x3F | 64 = 0x7F; bit 7 is left as it was read.
        emulator.data |= 64;
        emulator.B = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d F1: bit 6, with the byte copied to C.
    /// </summary>
    private static int SET_0x06_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 64;
        emulator.C = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d F2: bit 6, with the byte copied to D.
    /// </summary>
    private static int SET_0x06_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 64;
        emulator.D = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DD CB d F3: bit 6, with the byte copied to E.
    /// </summary>
    private static int SET_0x06_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // 0x80 | 64 = 0xC0, which E and memory both receive.
        emulator.data |= 64;
        emulator.E = emulator.data;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 9);
    }
}
