namespace TordeBex.OakCpu.Z80;

using System.Numerics;
using System.Runtime.CompilerServices;

/// <inheritdoc />
public sealed partial class Z80InstructionEmulator
{
    private static int IM_1<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // Every handler here first sets the table back to unprefixed, so the next fetch is not
        // decoded as another ED opcode.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Only the interrupt mode changes. No flags or other registers are touched.
        emulator.im = 1;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_A_I<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.I;
        // 0xA8 keeps S, Y and X from I. H and N are cleared and carry is kept.
        var tmp8 = emulator.I & 0xa8;
        tmp8 |= emulator.F & 0x01;
        // P/V shows IFF2 here instead of a parity result.
        tmp8 |= Unsafe.BitCast<bool, byte>(emulator.iff2) << 2;
        tmp8 |= Unsafe.BitCast<bool, byte>(emulator.I == 0) << 6;
        emulator.F = (byte)tmp8;
        return emulator.CompleteInstruction(true, 1);
    }

    private static int IN_E_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // All of BC is the port address, so B forms its upper byte.
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        // The byte is taken from data after the read request returns.
        emulator.E = emulator.data;
        // S, Y and X come from the byte read. H and N are cleared and carry is kept.
        var tmp32 = emulator.data & 0xa8;
        tmp32 |= emulator.F & 0x01;
        // P/V is set for even parity. Example: 0x03 has two set bits, so ~2 & 1 is 1.
        tmp32 |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        tmp32 |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)tmp32;
        return emulator.CompleteInstruction(true, 4);
    }

    private static int OUT_E_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.E;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        // WZ is the port address plus one, set after the write.
        emulator.WZ = (ushort)(emulator.BC + 1);
        return emulator.CompleteInstruction(false, 4);
    }

    private static int ADC_HL_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var tmp16a = emulator.HL;
        var tmp16b = emulator.DE;
        // Example: HL 0x7FFF with DE 0x0001 and carry clear gives 0x8000. That sets S, H and P/V
        // and leaves carry clear.
        var tmp32 = tmp16a + tmp16b + (emulator.F & 0x01);
        var tmp16 = tmp32 & 0xffff;
        var tmp8 = tmp32 >> 8;
        emulator.HL = (ushort)tmp32;
        // WZ is HL before the addition, plus one.
        emulator.WZ = (ushort)(tmp16a + 1);
        var flags = tmp8 & 0xa8;
        // Carry is bit 16 of the 17-bit sum.
        flags |= tmp32 >> 16 & 0x01;
        flags |= ((tmp32 ^ tmp16a) & (tmp32 ^ tmp16b) & 0x8000) >> 13; // Overflow 
        // Half-carry is the carry out of bit 11, moved from bit 12 to bit 4. N stays clear for the
        // add.
        flags |= ((tmp16a ^ tmp32 ^ tmp16b) & 0x1000) >> 8;
        flags |= Unsafe.BitCast<bool, byte>(tmp16 == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 7);
    }

    private static int LD_DE_nn_ED_5B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        // tmp16 ends at PC+2 after both operand fetches, and it becomes PC only at the end.
        var tmp16 = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8a = emulator.data;
        emulator.address = tmp16++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8b = emulator.data;
        // nn is little-endian, so the first operand byte is its low half.
        emulator.address = (ushort)((tmp8b << 8) | tmp8a);
        // The cast wraps nn 0xFFFF to 0x0000 for the second byte, and that value also ends up in
        // WZ.
        var tmp16a = (ushort)(((tmp8b << 8) | tmp8a) + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8aa = emulator.data;
        emulator.address = tmp16a;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8bb = emulator.data;
        emulator.PC = tmp16;
        emulator.WZ = tmp16a;
        // The low byte comes from nn and the high byte from nn+1.
        emulator.DE = (ushort)((tmp8bb << 8) | tmp8aa);
        return emulator.CompleteInstruction(false, 12);
    }

    private static int IM_2<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.im = 2;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_A_R<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.R;
        // Same flag rules as LD A,I, but taken from R.
        var tmp8 = emulator.R & 0xa8;
        tmp8 |= emulator.F & 0x01;
        tmp8 |= Unsafe.BitCast<bool, byte>(emulator.iff2) << 2;
        tmp8 |= Unsafe.BitCast<bool, byte>(emulator.R == 0) << 6;
        emulator.F = (byte)tmp8;
        return emulator.CompleteInstruction(true, 1);
    }

    private static int IN_H_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        emulator.H = emulator.data;
        var tmp32 = emulator.data & 0xa8;
        tmp32 |= emulator.F & 0x01;
        tmp32 |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        tmp32 |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)tmp32;
        return emulator.CompleteInstruction(true, 4);
    }

    private static int OUT_H_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.H;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        return emulator.CompleteInstruction(false, 4);
    }

    private static int SBC_HL_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var tmp16a = emulator.HL;
        var tmp16b = emulator.HL;
        // Subtracting HL from itself gives 0 with carry clear. With carry set it gives -1, which
        // stores 0xFFFF and sets S, Y, X, H and C.
        var tmp32 = tmp16a - tmp16b - (emulator.F & 0x01);
        var tmp16 = tmp32 & 0xffff;
        var tmp8 = tmp32 >> 8;
        emulator.HL = (ushort)tmp32;
        emulator.WZ = (ushort)(tmp16a + 1);
        const int SubtractFlags = 0x02;
        var flags = SubtractFlags;
        flags |= tmp8 & 0xa8;
        flags |= tmp32 >> 16 & 0x01;
        flags |= ((tmp16a ^ tmp16b) & (tmp32 ^ tmp16a) & 0x8000) >> 13; // Overflow 
        flags |= ((tmp16a ^ tmp16b ^ tmp32) & 0x1000) >> 8;
        flags |= Unsafe.BitCast<bool, byte>(tmp16 == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 7);
    }

    private static int LD_nn_HL_ED_63<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var tmp16 = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8a = emulator.data;
        emulator.address = tmp16++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8b = emulator.data;
        emulator.address = (ushort)((tmp8b << 8) | tmp8a);
        // L goes to nn and H to nn+1.
        emulator.data = emulator.L;
        var tmp16a = (ushort)(((tmp8b << 8) | tmp8a) + 1);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.address = tmp16a;
        emulator.data = emulator.H;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = tmp16;
        emulator.WZ = tmp16a;
        return emulator.CompleteInstruction(false, 12);
    }

    private static int RRD<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Example: A 0x12 with (HL) 0x34 gives A 0x14 and (HL) 0x23.
        var tmp8 = emulator.A & 0x0f;
        emulator.A = (byte)((emulator.A & 0xf0) | (emulator.data & 0x0f));
        emulator.data = (byte)((emulator.data >> 4) | (tmp8 << 4));
        // Flags come from the new A. Carry is kept, and H and N are cleared.
        var tmp32 = emulator.A & 0xa8;
        tmp32 |= emulator.F & 0x01;
        tmp32 |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        tmp32 |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)tmp32;
        emulator.WZ = (ushort)(emulator.HL + 1);
        // The rotated byte is written back to the same HL after F and WZ are set.
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 10);
    }

    private static int IN_L_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        emulator.L = emulator.data;
        var tmp32 = emulator.data & 0xa8;
        tmp32 |= emulator.F & 0x01;
        tmp32 |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        tmp32 |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)tmp32;
        return emulator.CompleteInstruction(true, 4);
    }

    private static int OUT_L_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.L;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        return emulator.CompleteInstruction(false, 4);
    }

    private static int ADC_HL_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var tmp16a = emulator.HL;
        var tmp16b = emulator.HL;
        // This doubles HL plus carry. Example: HL 0x8000 with carry set gives 0x10001, so HL
        // becomes 0x0001 with carry and P/V set.
        var tmp32 = tmp16a + tmp16b + (emulator.F & 0x01);
        var tmp16 = tmp32 & 0xffff;
        var tmp8 = tmp32 >> 8;
        emulator.HL = (ushort)tmp32;
        emulator.WZ = (ushort)(tmp16a + 1);
        var flags = tmp8 & 0xa8;
        flags |= tmp32 >> 16 & 0x01;
        flags |= ((tmp32 ^ tmp16a) & (tmp32 ^ tmp16b) & 0x8000) >> 13; // Overflow 
        flags |= ((tmp16a ^ tmp32 ^ tmp16b) & 0x1000) >> 8;
        flags |= Unsafe.BitCast<bool, byte>(tmp16 == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 7);
    }

    private static int LD_HL_nn_ED_6B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var tmp16 = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8a = emulator.data;
        emulator.address = tmp16++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8b = emulator.data;
        emulator.address = (ushort)((tmp8b << 8) | tmp8a);
        var tmp16a = (ushort)(((tmp8b << 8) | tmp8a) + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8aa = emulator.data;
        emulator.address = tmp16a;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8bb = emulator.data;
        emulator.PC = tmp16;
        emulator.WZ = tmp16a;
        emulator.HL = (ushort)((tmp8bb << 8) | tmp8aa);
        return emulator.CompleteInstruction(false, 12);
    }

    private static int RLD<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Example: A 0x12 with (HL) 0x34 gives A 0x13 and (HL) 0x42. The byte cast drops the
        // nibble shifted out of bit 7.
        var tmp8 = emulator.A & 0x0f;
        emulator.A = (byte)((emulator.A & 0xf0) | (emulator.data >> 4));
        emulator.data = (byte)((emulator.data << 4) | tmp8);
        var tmp32 = emulator.A & 0xa8;
        tmp32 |= emulator.F & 0x01;
        tmp32 |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        tmp32 |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)tmp32;
        emulator.WZ = (ushort)(emulator.HL + 1);
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 10);
    }

    private static int IN_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        // Only F changes, because the byte read is not stored in any register.
        var tmp32 = emulator.data & 0xa8;
        tmp32 |= emulator.F & 0x01;
        tmp32 |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        tmp32 |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)tmp32;
        return emulator.CompleteInstruction(true, 4);
    }

    private static int OUT_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        // This form always sends 0.
        emulator.data = 0;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        return emulator.CompleteInstruction(false, 4);
    }

    private static int SBC_HL_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var tmp16a = emulator.HL;
        var tmp16b = emulator.SP;
        // tmp32 may go negative. Example: HL 0x0000, SP 0x0001 and carry clear give -1, so HL
        // becomes 0xFFFF and the arithmetic shift by 16 yields -1, whose bit 0 reports the borrow.
        var tmp32 = tmp16a - tmp16b - (emulator.F & 0x01);
        var tmp16 = tmp32 & 0xffff;
        var tmp8 = tmp32 >> 8;
        emulator.HL = (ushort)tmp32;
        emulator.WZ = (ushort)(tmp16a + 1);
        // N (0x02) is always set for the subtract.
        const int SubtractFlags = 0x02;
        var flags = SubtractFlags;
        flags |= tmp8 & 0xa8;
        flags |= tmp32 >> 16 & 0x01;
        // Overflow means the operands differ in sign and the result's sign differs from HL. Bit 15
        // shifted right by 13 lands on P/V (bit 2).
        flags |= ((tmp16a ^ tmp16b) & (tmp32 ^ tmp16a) & 0x8000) >> 13; // Overflow 
        // Half-carry is the borrow out of bit 11, moved from bit 12 down to bit 4.
        flags |= ((tmp16a ^ tmp16b ^ tmp32) & 0x1000) >> 8;
        // Z tests all 16 bits of the result, while S, Y and X come from its high byte only.
        flags |= Unsafe.BitCast<bool, byte>(tmp16 == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 7);
    }

    private static int LD_nn_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var tmp16 = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8a = emulator.data;
        emulator.address = tmp16++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8b = emulator.data;
        emulator.address = (ushort)((tmp8b << 8) | tmp8a);
        // SPL goes to nn and SPH to nn+1.
        emulator.data = emulator.SPL;
        var tmp16a = (ushort)(((tmp8b << 8) | tmp8a) + 1);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.address = tmp16a;
        emulator.data = emulator.SPH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = tmp16;
        emulator.WZ = tmp16a;
        return emulator.CompleteInstruction(false, 12);
    }

    private static int IN_A_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        emulator.A = emulator.data;
        var tmp32 = emulator.data & 0xa8;
        tmp32 |= emulator.F & 0x01;
        tmp32 |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        tmp32 |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)tmp32;
        return emulator.CompleteInstruction(true, 4);
    }

    private static int OUT_A_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.A;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.BC + 1);
        return emulator.CompleteInstruction(false, 4);
    }

    private static int ADC_HL_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var tmp16a = emulator.HL;
        var tmp16b = emulator.SP;
        var tmp32 = tmp16a + tmp16b + (emulator.F & 0x01);
        var tmp16 = tmp32 & 0xffff;
        var tmp8 = tmp32 >> 8;
        emulator.HL = (ushort)tmp32;
        emulator.WZ = (ushort)(tmp16a + 1);
        var flags = tmp8 & 0xa8;
        flags |= tmp32 >> 16 & 0x01;
        flags |= ((tmp32 ^ tmp16a) & (tmp32 ^ tmp16b) & 0x8000) >> 13; // Overflow 
        flags |= ((tmp16a ^ tmp32 ^ tmp16b) & 0x1000) >> 8;
        flags |= Unsafe.BitCast<bool, byte>(tmp16 == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 7);
    }

    private static int LD_SP_nn_ED_7B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var tmp16 = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8a = emulator.data;
        emulator.address = tmp16++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8b = emulator.data;
        emulator.address = (ushort)((tmp8b << 8) | tmp8a);
        var tmp16a = (ushort)(((tmp8b << 8) | tmp8a) + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8aa = emulator.data;
        emulator.address = tmp16a;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var tmp8bb = emulator.data;
        emulator.PC = tmp16;
        emulator.WZ = tmp16a;
        emulator.SP = (ushort)((tmp8bb << 8) | tmp8aa);
        return emulator.CompleteInstruction(false, 12);
    }

    private static int LDI<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.address = emulator.DE;
        emulator.DE++;
        // The byte just read is written unchanged to the old DE.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // X and Y come from A plus the copied byte. Example: A 0x01 with byte 0x0A gives 0x0B,
        // setting X (bit 3) and Y (bit 1, moved to bit 5).
        var tmp32 = emulator.A + emulator.data;
        // BC is decremented before the P/V test, so P/V clears on the last byte.
        emulator.BC--;
        // 0xC1 keeps S, Z and C, and clears H and N.
        var flags = emulator.F & 0xc1;
        flags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        flags |= Unsafe.BitCast<bool, byte>((tmp32 & 0x08) != 0) << 3;
        flags |= Unsafe.BitCast<bool, byte>((tmp32 & 0x02) != 0) << 5;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 8);
    }

    private static int CPI<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.BC--;
        // WZ steps in the same direction as HL.
        emulator.WZ++;
        var a = emulator.A;
        // tmp8 is an int and goes negative when A is below the byte. Bit 7 of its two's complement
        // still gives the 8-bit sign. It is 0 only when both are equal.
        var tmp8 = a - emulator.data; // SZ.N.
        // Half-carry is the borrow out of bit 3, read back as bit 4 of the XOR of both operands
        // and the result.
        var tmp8h = ((tmp8 ^ a ^ emulator.data) & 0x10) >> 4; // .....H
        var tmp8x = tmp8 - tmp8h; // Cheet for XY flags.
        // Example: A 0x10 with byte 0x01 gives 0x0F with H = 1, so 0x0E feeds X (bit 3) and Y (bit
        // 1, moved to bit 5).
        var tmp32 = tmp8x & 0x08; // .....X
        var tmp32x = tmp8x & 0x02; // .....Y
        // N is always set, and carry is kept from the old F.
        var flags = 0x02;
        flags |= tmp8 & 0x80;
        flags |= emulator.F & 0x01;
        // P/V reflects BC after the decrement, so it clears when the count reaches zero.
        flags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 != 0) << 3;
        flags |= Unsafe.BitCast<bool, byte>(tmp8h != 0) << 4;
        flags |= Unsafe.BitCast<bool, byte>(tmp32x != 0) << 5;
        flags |= Unsafe.BitCast<bool, byte>(tmp8 == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 8);
    }

    private static int INI<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        // WZ is taken from BC before B is decremented, so it is the port address plus one.
        emulator.WZ = (ushort)(emulator.BC + 1);
        emulator.B--;
        emulator.address = emulator.HL;
        emulator.HL++;
        var tmp16 = emulator.C + 1;
        // C+1 is masked to 8 bits, so C = 0xFF adds 0, not 256.
        var tmp32 = emulator.data + (tmp16 & 255);
        // P/V is the parity of the low three bits of k XORed with the already decremented B, so B
        // must be decremented before this line.
        var tmp8b = (tmp32 & 7) ^ emulator.B;
        // Y and X (0x28) come from the decremented B, not from the data byte. S is taken from the
        // same B further down.
        var flags = emulator.B & 0x28;
        // k is the port byte plus C+1 cut to 8 bits, and a sum above 255 sets both carry (bit 0)
        // and half-carry (bit 4). Example: data 0xF0 with C 0x1F gives 0xF0 + 0x20 = 0x110, so
        // both are set.
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255);
        // N copies bit 7 of the transferred byte (0x80 >> 6 = 0x02).
        flags |= (emulator.data & 0x80) >> 6;
        flags |= (~BitOperations.PopCount((uint)((byte)tmp8b)) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        flags |= emulator.B & 0x80;
        emulator.F = (byte)flags;
        // The write goes to the old HL, which was captured in address before the increment. It
        // happens only after F is final.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 8);
    }

    private static int OUTI<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // B is decremented before the port write, so the port address and WZ both use the new B.
        // Example: BC 0x0210 writes to port 0x0110 and sets WZ to 0x0111.
        emulator.B--;
        emulator.address = (ushort)((emulator.B << 8) | emulator.C);
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        emulator.WZ = (ushort)(((emulator.B << 8) | emulator.C) + 1);
        // k uses L after HL was incremented, so HL 0x40FF gives L 0x00 here.
        var tmp32 = emulator.data + (emulator.L & 255);
        var tmp8b = (tmp32 & 7) ^ emulator.B;
        var flags = emulator.B & 0x28;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255);
        flags |= (emulator.data & 0x80) >> 6;
        flags |= (~BitOperations.PopCount((uint)((byte)tmp8b)) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        flags |= emulator.B & 0x80;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 8);
    }

    private static int LDD<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL--;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.address = emulator.DE;
        emulator.DE--;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        var tmp32 = emulator.A + emulator.data;
        emulator.BC--;
        var flags = emulator.F & 0xc1;
        flags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        flags |= Unsafe.BitCast<bool, byte>((tmp32 & 0x08) != 0) << 3;
        flags |= Unsafe.BitCast<bool, byte>((tmp32 & 0x02) != 0) << 5;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 8);
    }

    private static int CPD<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL--;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.BC--;
        emulator.WZ--;
        var a = emulator.A;
        var tmp8 = a - emulator.data; // SZ.N.
        var tmp8h = ((tmp8 ^ a ^ emulator.data) & 0x10) >> 4; // .....H
        var tmp8x = tmp8 - tmp8h; // Cheet for XY flags.
        var tmp32 = tmp8x & 0x08; // .....X
        var tmp32x = tmp8x & 0x02; // .....Y
        var flags = 0x02;
        flags |= tmp8 & 0x80;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 != 0) << 3;
        flags |= Unsafe.BitCast<bool, byte>(tmp8h != 0) << 4;
        flags |= Unsafe.BitCast<bool, byte>(tmp32x != 0) << 5;
        flags |= Unsafe.BitCast<bool, byte>(tmp8 == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 8);
    }

    private static int IND<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        // WZ is the original BC minus one, taken before B is decremented.
        emulator.WZ = (ushort)(emulator.BC - 1);
        emulator.B--;
        emulator.address = emulator.HL;
        emulator.HL--;
        // For C = 0 this is -1, and the mask below turns it into 0xFF.
        var tmp16 = emulator.C - 1;
        var tmp32 = emulator.data + (tmp16 & 255);
        var tmp8b = (tmp32 & 7) ^ emulator.B;
        var flags = emulator.B & 0x28;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255);
        flags |= (emulator.data & 0x80) >> 6;
        flags |= (~BitOperations.PopCount((uint)((byte)tmp8b)) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        flags |= emulator.B & 0x80;
        emulator.F = (byte)flags;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(true, 8);
    }

    private static int OUTD<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL--;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.B--;
        emulator.address = (ushort)((emulator.B << 8) | emulator.C);
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        // WZ uses the decremented B and then subtracts one.
        emulator.WZ = (ushort)(((emulator.B << 8) | emulator.C) - 1);
        var tmp32 = emulator.data + (emulator.L & 255);
        var tmp8b = (tmp32 & 7) ^ emulator.B;
        var flags = emulator.B & 0x28;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255);
        flags |= (emulator.data & 0x80) >> 6;
        flags |= (~BitOperations.PopCount((uint)((byte)tmp8b)) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(tmp32 > 255) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        flags |= emulator.B & 0x80;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 8);
    }
}
