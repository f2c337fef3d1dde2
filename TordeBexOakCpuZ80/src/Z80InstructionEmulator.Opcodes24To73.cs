/*
 * Emulates a block of Z80 opcodes: 8-bit increments and decrements, immediate and absolute loads,
 * DAA, CPL, SCF, CCF, relative jumps on Z and C, 16-bit adds into HL, 16-bit steps of HL and SP,
 * and moves between registers and (HL). Each handler is a static generic method that takes the
 * emulator and the bus handler by ref; the allows ref struct constraint lets a ref struct handler
 * be passed without boxing. Memory traffic goes through the shared address and data fields: a
 * handler sets address (and data for a write) and calls OnActionRequired with MemoryRead or
 * MemoryWrite; after a read it takes the byte from data. Every handler ends by returning
 * CompleteInstruction, passing true exactly where it rewrites F, and a count that is 0 for plain
 * register moves and larger with bus accesses, such as 3 for one read and 12 for four.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using static TordeBex.OakCpu.Z80.ActionRequired;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// INC H. Flags come from the new value: bits 5 and 3 copied from H, C kept from the old F, N
    /// left clear, P/V set only when the result is 0x80 (signed overflow from 0x7F), H set when the
    /// low nibble wrapped to 0 (carry out of bit 3), Z set on zero, S from bit 7. Example: H=0x7F
    /// becomes 0x80, which sets S, P/V and H and clears Z, so F is 0x94 plus the old carry.
    /// </summary>
    private static int INC_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H++;

        var flags = emulator.H & 0b0010_1000;
        // INC keeps the carry, so bit 0 is the only bit of the old F that survives; N (bit 1)
        // appears in no term, so it ends clear.
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.H == 0b1000_0000) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.H & 0b0000_1111) == 0b0000_0000) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.H == 0b0000_0000) << 6;
        flags |= emulator.H & 0b1000_0000;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// DEC H, the mirror of INC H: N is forced on by the starting 0b0000_0010, P/V is set only when
    /// the result is 0x7F (0x80 minus one overflowed), and H is set when the low nibble is 0xF (a
    /// borrow from bit 4). Example: H=0x10 becomes 0x0F; the H flag and bit 3 are set and S, Z and
    /// P/V are clear, so F is 0x1A plus the old carry.
    /// </summary>
    private static int DEC_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H--;

        var flags = 0b0000_0010;
        flags |= emulator.H & 0b0010_1000;
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.H == 0b0111_1111) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.H & 0b0000_1111) == 0b0000_1111) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.H == 0b0000_0000) << 6;
        flags |= emulator.H & 0b1000_0000;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// LD H,n: the immediate byte sits at PC. PC is advanced past it before the bus call, and the
    /// byte read into data is copied to H.
    /// </summary>
    private static int LD_H_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        emulator.H = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// DAA corrects A after a BCD add or subtract, using the H, N and C flags left by the previous
    /// instruction. The correction is built up in amountToAdd: 0x06 when H was set or the low
    /// nibble is above 9, plus 0x60 and a carry when C was set or A is above 0x99. It is subtracted
    /// when N is set and added otherwise.
    /// </summary>
    private static int DAA<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var setCarry = false;

        // The low nibble is captured before A changes, because the half-carry rules below test the
        // original nibble, not the adjusted one.
        var lowNibbleOfA = (byte)(emulator.A & 0b0000_1111);
        byte amountToAdd = 0;
        if ((emulator.F & 0b0001_0000) == 0b0001_0000 || lowNibbleOfA > 9)
        {
            amountToAdd += 0x06;
        }

        // The test uses A before the adjustment. Example: A=0x9A with no flags set: nibble 0xA
        // gives 0x06, A above 0x99 gives 0x60 and a carry, so A becomes 0x9A+0x66, which wraps to
        // 0x00.
        if ((emulator.F & 0b0000_0001) == 0b0000_0001 || emulator.A > 0b1001_1001)
        {
            amountToAdd += 0x60;
            setCarry = true;
        }

        // N chooses the direction, so the same correction undoes either an add or a subtract.
        if ((emulator.F & 0b0000_0010) == 0b0000_0010)
        {
            emulator.A -= amountToAdd;
        }
        else
        {
            emulator.A += amountToAdd;
        }

        // New H: on the subtract path it is set only when H was already set and the original low
        // nibble is below 6; on the add path it is set when the original low nibble is 10 or more.
        // For the 0x9A example the nibble is 10, so H ends set.
        var setHalfCarry = false;
        if ((emulator.F & 0b0000_0010) == 0b0000_0010)
        {
            if ((emulator.F & 0b0001_0000) == 0b0001_0000 && lowNibbleOfA < 6)
            {
                setHalfCarry = true;
            }
        }
        else if (lowNibbleOfA >= 10)
        {
            setHalfCarry = true;
        }

        // C goes to bit 0; the mask 0xA8 copies S and bits 5 and 3 from the new A, and N is
        // carried over unchanged from the old F.
        int flags = Unsafe.BitCast<bool, byte>(setCarry);
        flags |= emulator.A & 0b1010_1000;
        flags |= Unsafe.BitCast<bool, byte>(setHalfCarry) << 4;
        flags |= emulator.F & 0b0000_0010;
        // P/V holds parity here: PopCount has bit 0 set for an odd count, so the inverted bit 0 is
        // 1 for an even count. Example: A=0x17 has four set bits, so P/V is set; A=0x00 has none,
        // so P/V is set as well, giving F=0x55 for the 0x9A case.
        flags |= Unsafe.BitCast<bool, byte>((~BitOperations.PopCount(emulator.A) & 0b1) == 0b1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0b0000_0000) << 6;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// JR Z,d: the displacement byte at PC is read whether or not the jump is taken, and the jump
    /// is taken only when Z (bit 6) is set. pc starts at the address after the displacement, and
    /// the signed byte is added to that, wrapping through the ushort cast. Example: PC=0x1000 on
    /// entry and displacement 0xFE (-2): pc = 0x1001 - 2 = 0x0FFF.
    /// </summary>
    private static int JR_Z_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        // Not taken: PC simply skips the displacement and the smaller count, 3, is passed instead
        // of 8.
        if ((emulator.F & 0b0100_0000) != 0b0100_0000)
        {
            emulator.PC = pc;
            return emulator.CompleteInstruction(false, 3);
        }

        // The (sbyte) cast turns 0x80 to 0xFF into backward steps of up to 128. Only the taken
        // path loads WZ, with the target address.
        pc = (ushort)(pc + (sbyte)emulator.data);
        emulator.WZ = pc;
        emulator.PC = pc;

        return emulator.CompleteInstruction(false, 8);
    }

    /// <summary>
    /// ADD HL,HL. The sum is formed in int, so a carry out of bit 15 lands in bit 16 instead of
    /// being lost.
    /// </summary>
    private static int ADD_HL_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // Preserves S, Z, and P/V.
        var hl = emulator.HL;
        var left = hl;
        var right = hl;
        // Example: HL=0x0800 gives result 0x1000. left^right^result is 0x1000, so bit 12 marks a
        // carry out of bit 11 and H is set; bit 16 is 0, so C is clear.
        var result = left + right;
        var result8Bit = result >> 8;
        // HL is overwritten here, which is why WZ below is computed from the saved hl and not from
        // emulator.HL.
        emulator.HL = (ushort)result;
        // WZ = HL + 1
        emulator.WZ = (ushort)(hl + 1);

        // Bits 5 and 3 come from the high byte of the result. N is in no term, so it ends clear.
        var flags = result8Bit & 0b0010_1000;
        flags |= emulator.F & 0b1100_0100;
        flags |= result >> 16 & 0b1; // Carry flag.
        flags |= ((left ^ result ^ right) & 0b0001_0000_0000_0000) >> 8; // Half carry.
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// LD HL,(nn) does four reads in order: the low and then the high byte of nn at PC and PC+1,
    /// then L from nn and H from nn+1. Because nn+1 is cast to ushort, nn=0xFFFF takes the high
    /// byte from 0x0000.
    /// </summary>
    private static int LD_HL_nn_2A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        // The PC advance is kept in the local pc. emulator.PC stays at the operand address through
        // all four bus calls and is written once at the end, two bytes further on.
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte first = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte second = emulator.data;
        // Operands are little-endian: second is the high byte. Example: operand bytes 0x34 then
        // 0x12 give nn=0x1234, and the data reads go to 0x1234 and 0x1235.
        emulator.address = (ushort)((second << 8) | first);
        ushort nn1 = (ushort)(((second << 8) | first) + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte third = emulator.data;
        emulator.address = nn1;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte fourth = emulator.data;

        emulator.PC = pc;
        // WZ = nn + 1
        emulator.WZ = nn1;
        // The byte from nn+1 becomes the high half of HL.
        emulator.HL = (ushort)((fourth << 8) | third);

        return emulator.CompleteInstruction(false, 12);
    }

    /// <summary>
    /// DEC HL is a 16-bit step that leaves F alone, so it passes false.
    /// </summary>
    private static int DEC_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.HL--;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// INC L applies the same flag rules as INC H to L. Example: L=0xFF becomes 0x00, which sets Z
    /// and H and clears S and P/V.
    /// </summary>
    private static int INC_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L++;

        var flags = emulator.L & 0b0010_1000;
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.L == 0b1000_0000) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.L & 0b0000_1111) == 0b0000_0000) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.L == 0b0000_0000) << 6;
        flags |= emulator.L & 0b1000_0000;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// DEC L applies the DEC H rules to L. Example: L=0x80 becomes 0x7F, which sets P/V (signed
    /// overflow), H (low nibble 0xF), N, and bits 5 and 3, so F is 0x3E plus the old carry.
    /// </summary>
    private static int DEC_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L--;

        var flags = 0b0000_0010;
        flags |= emulator.L & 0b0010_1000;
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.L == 0b0111_1111) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.L & 0b0000_1111) == 0b0000_1111) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.L == 0b0000_0000) << 6;
        flags |= emulator.L & 0b1000_0000;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// LD L,n reads one immediate byte at PC, like LD H,n.
    /// </summary>
    private static int LD_L_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.L = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// CPL inverts A. H and N are forced on by 0b0001_0010, bits 5 and 3 come from the new A, and
    /// S, Z, P/V and C are kept by the mask 0b1100_0101. Example: A=0x5A becomes 0xA5, whose bit 5
    /// is set and bit 3 clear, so the low flag bits read 0x32.
    /// </summary>
    private static int CPL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A = (byte)~emulator.A;

        var flags = 0b0001_0010;
        flags |= emulator.A & 0b0010_1000;
        flags |= emulator.F & 0b1100_0101;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// JR NC,d has the same shape as JR Z,d, but the early exit below fires when carry is set, so
    /// the jump is taken only when C is clear.
    /// </summary>
    private static int JR_NC_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        if ((emulator.F & 0b0000_0001) == 0b0000_0001)
        {
            emulator.PC = pc;
            return emulator.CompleteInstruction(false, 3);
        }

        pc = (ushort)(pc + (sbyte)emulator.data);
        emulator.WZ = pc;
        emulator.PC = pc;

        return emulator.CompleteInstruction(false, 8);
    }

    /// <summary>
    /// LD SP,nn reads the low byte and then the high byte at PC and PC+1. PC is written only after
    /// both reads.
    /// </summary>
    private static int LD_SP_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte first = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        emulator.PC = pc;
        // data still holds the second read at this point, so it supplies the high byte.
        emulator.SP = (ushort)((emulator.data << 8) | first);

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// LD (nn),A fetches nn as LD SP,nn does, then writes A to nn. Afterwards W holds A and Z holds
    /// the low byte of nn plus one.
    /// </summary>
    private static int LD_nn_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte first = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte second = emulator.data;

        emulator.address = (ushort)((second << 8) | first);
        emulator.data = emulator.A;
        // first is incremented only after the address is built, so the write still targets nn. As
        // a byte it wraps within itself: nn=0x12FF leaves Z=0x00 with no carry into W.
        first++;
        // second is reused to hold A, which goes to W after the write.
        second = emulator.A;
        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        emulator.PC = pc;
        emulator.W = second;
        emulator.Z = first;

        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// INC SP is a 16-bit step that leaves F alone, so it passes false.
    /// </summary>
    private static int INC_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.SP++;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// INC (HL) is a read-modify-write: the byte at HL is read into data, incremented in place,
    /// flagged with the INC r rules, and written back. F is updated before the write call.
    /// </summary>
    private static int INC_HL_34<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        emulator.data++;

        var flags = emulator.data & 0b0010_1000;
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0b1000_0000) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data & 0b0000_1111) == 0b0000_0000) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0b0000_0000) << 6;
        flags |= emulator.data & 0b1000_0000;

        emulator.F = (byte)flags;
        // address has not changed since the read, so the incremented byte goes back to the same
        // location.
        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// DEC (HL) follows the same read-modify-write order as INC (HL), with the DEC r flag rules
    /// applied to data.
    /// </summary>
    private static int DEC_HL_35<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        emulator.data--;

        var flags = 0b0000_0010;
        flags |= emulator.data & 0b0010_1000;
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0b0111_1111) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.data & 0b0000_1111) == 0b0000_1111) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.data == 0b0000_0000) << 6;
        flags |= emulator.data & 0b1000_0000;

        emulator.F = (byte)flags;
        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// LD (HL),n reads the immediate byte into data and then switches address to HL. data is not
    /// touched between the two calls, so the byte just read is the one written.
    /// </summary>
    private static int LD_HL_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.address = emulator.HL;

        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// SCF: C is set by the starting 1; H and N appear in no term, so they are cleared; S, Z and
    /// P/V are kept. Bits 5 and 3 come from (Q ^ F) | A, because ^ binds tighter than |. When Q
    /// equals F the XOR is 0 and those bits come from A alone.
    /// </summary>
    private static int SCF<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var temp = emulator.Q ^ emulator.F | emulator.A;

        var flags = 0b0000_0001;
        flags |= temp & 0b0010_1000;
        flags |= emulator.F & 0b1100_0100;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// JR C,d jumps only when carry is set; otherwise PC just steps over the displacement.
    /// </summary>
    private static int JR_C_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        if ((emulator.F & 0b0000_0001) != 0b0000_0001)
        {
            emulator.PC = pc;
            return emulator.CompleteInstruction(false, 3);
        }

        pc = (ushort)(pc + (sbyte)emulator.data);
        emulator.WZ = pc;
        emulator.PC = pc;

        return emulator.CompleteInstruction(false, 8);
    }

    /// <summary>
    /// ADD HL,SP works like ADD HL,HL with SP as the right operand. Example: HL=0xFFFF and
    /// SP=0x0001 give 0x10000, so HL becomes 0x0000 and C and H are set. Z is taken from the old F,
    /// so it does not reflect the zero result.
    /// </summary>
    private static int ADD_HL_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // Preserves S, Z, and P/V.
        var hl = emulator.HL;
        var left = hl;
        var right = emulator.SP;
        var result = left + right;
        var result8Bit = result >> 8;
        emulator.HL = (ushort)result;
        // WZ = HL + 1
        emulator.WZ = (ushort)(hl + 1);

        var flags = result8Bit & 0b0010_1000;
        flags |= emulator.F & 0b1100_0100;
        flags |= result >> 16 & 0b1; // Carry flag.
        flags |= ((left ^ result ^ right) & 0b0001_0000_0000_0000) >> 8; // Half carry.
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// LD A,(nn) does three reads: the two operand bytes, then A from nn. nn1 is not read from; it
    /// only sets WZ.
    /// </summary>
    private static int LD_A_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte first = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        byte second = emulator.data;
        emulator.address = (ushort)((second << 8) | first);
        ushort nn1 = (ushort)(((second << 8) | first) + 1);
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.A = emulator.data;

        emulator.PC = pc;
        // WZ = nn + 1
        emulator.WZ = nn1;

        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// DEC SP is a 16-bit step that leaves F alone.
    /// </summary>
    private static int DEC_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.SP--;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// INC A applies the same flag rules as INC H to A.
    /// </summary>
    private static int INC_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A++;

        var flags = emulator.A & 0b0010_1000;
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0b1000_0000) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A & 0b0000_1111) == 0b0000_0000) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0b0000_0000) << 6;
        flags |= emulator.A & 0b1000_0000;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// DEC A applies the same flag rules as DEC H to A.
    /// </summary>
    private static int DEC_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A--;

        var flags = 0b0000_0010;
        flags |= emulator.A & 0b0010_1000;
        flags |= emulator.F & 0b0000_0001;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0b0111_1111) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A & 0b0000_1111) == 0b0000_1111) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0b0000_0000) << 6;
        flags |= emulator.A & 0b1000_0000;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// LD A,n reads one immediate byte at PC and moves it into A.
    /// </summary>
    private static int LD_A_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// CCF: the new carry is the inverse of the old one, H takes the old carry moved from bit 0 to
    /// bit 4, N is cleared, and S, Z and P/V are kept. Bits 5 and 3 come from (Q ^ F) | A, as in
    /// SCF. Example: old C=1 gives C=0 and H=1.
    /// </summary>
    private static int CCF<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var flags = (emulator.Q ^ emulator.F | emulator.A) & 0b0010_1000;
        flags |= emulator.F & 0b1100_0100;
        // Every term reads the old F, because F is assigned only once at the end.
        flags |= Unsafe.BitCast<bool, byte>((emulator.F & 0b0000_0001) == 0);
        flags |= (emulator.F & 0b0000_0001) << 4;

        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Copying B onto itself changes nothing, so the handler only calls CompleteInstruction.
    /// </summary>
    private static int LD_B_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Register-to-register moves leave F alone and touch no memory, so they all pass false and 0.
    /// </summary>
    private static int LD_B_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.B = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_B_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.B = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_B_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.B = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_B_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.B = emulator.H;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_B_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.B = emulator.L;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// LD B,(HL) does one read at HL and copies the byte into B, passing 3 for that access.
    /// </summary>
    private static int LD_B_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.B = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_B_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.B = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.C = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copying C onto itself has no effect, like LD B,B.
    /// </summary>
    private static int LD_C_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.C = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.C = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.C = emulator.H;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.C = emulator.L;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// LD C,(HL) uses the same single read at HL as LD B,(HL).
    /// </summary>
    private static int LD_C_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.C = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_C_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.C = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.D = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.D = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.D = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.D = emulator.H;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.D = emulator.L;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// LD D,(HL) reads one byte at HL into D.
    /// </summary>
    private static int LD_D_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.D = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_D_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.D = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.E = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.E = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.E = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.E = emulator.H;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.E = emulator.L;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// LD E,(HL) reads one byte at HL into E.
    /// </summary>
    private static int LD_E_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.E = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_E_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.E = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_H_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_H_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_H_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_H_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_H_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_H_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H = emulator.L;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// address is taken from HL before H is assigned, so the read uses HL as it is on entry.
    /// </summary>
    private static int LD_H_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.H = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_H_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.H = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_L_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_L_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_L_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_L_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_L_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L = emulator.H;
        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_L_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// LD L,(HL) reads from HL as it is on entry, the same way LD H,(HL) does.
    /// </summary>
    private static int LD_L_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(MemoryRead, emulator.address, emulator.data);
        emulator.L = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_L_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.L = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// LD (HL),B: B is placed in data before the write call, because the write passes data as its
    /// value.
    /// </summary>
    private static int LD_HL_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.B;
        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_HL_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.C;
        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 3);
    }

    private static int LD_HL_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.D;
        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// LD (HL),E follows the same pattern: it loads E into data, then writes to HL.
    /// </summary>
    private static int LD_HL_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.E;
        handler.OnActionRequired(MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 3);
    }
}
