/*
 * Emulates the Z80 repeating block instructions (copy, compare, port input and port output, each
 * in an incrementing and a decrementing form) and a set of IY register instructions, one static
 * generic handler per opcode. Each handler first resets opcodeStepTable to
 * OpcodeStepTableNoPrefix, then does its work on the emulator's registers. Memory and port
 * accesses go through the shared address and data fields and a call to handler.OnActionRequired,
 * after which data is used as the byte transferred. F is rebuilt bit by bit using the Z80 layout:
 * C=0, N=1, P/V=2, bit 3, H=4, bit 5, Z=6, S=7. Every handler ends by returning
 * CompleteInstruction with a flag and a count. The block handlers move a single element per call;
 * while their counter is nonzero they rewind PC by two bytes so the same instruction runs again,
 * and they pass 13 instead of 8.
 */
namespace TordeBex.OakCpu.Z80;

using System.Numerics;
using System.Runtime.CompilerServices;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Copies one byte from (HL) to (DE), increments both pointers and decrements BC; it stops when
    /// BC reaches 0 and otherwise rewinds PC to repeat.
    /// </summary>
    static int LDIR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Reset before any bus access, so the table is already back to the unprefixed one
        // whichever branch returns below.
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from HL
        emulator.address = emulator.HL;
        emulator.HL++;
        // HL has already been incremented; the read uses the old value saved in address, and data
        // then holds the byte that the following write stores.
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);

        // Write to DE
        emulator.address = emulator.DE;
        emulator.DE++;
        handler.OnActionRequired(Z80.ActionRequired.MemoryWrite, emulator.address, emulator.data);

        ushort tmp16;
        // Only bits 1 and 3 of this sum are used, and only when the loop ends. For example, A=0x10
        // and data=0x22 give 0x32, so bit 3 is clear and bit 1 is set.
        var tmp16h = emulator.A + emulator.data;

        // BC is decremented before the test, so entering with BC=1 copies exactly one byte and
        // takes the stop branch.
        emulator.BC--;
        if (emulator.BC == 0)
        {
            // S, Z and C are kept, H and N end up clear, and P/V is 0 because BC is 0 here. Bit 3
            // comes from bit 3 of A+data and bit 5 from bit 1 of it; the 0x32 example therefore
            // sets only bit 5 of those two.
            var tmp8 = tmp16h & 0b00001000;
            var tmp8h = tmp16h & 0b00000010;
            var z80FlagsTmp8 = (byte)(emulator.F & 0b11000001);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8 != 0) << 3);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h != 0) << 5);
            emulator.F = z80FlagsTmp8;
            return emulator.CompleteInstruction(true, 8);
        }

        // For the repeat, WZ gets PC-1 and PC gets PC-2. With PC=0x8002 this gives WZ=0x8001 and
        // PC=0x8000.
        tmp16 = emulator.PC;
        tmp16--;
        emulator.WZ = tmp16;
        tmp16--;
        // On repeat, bits 3 and 5 come from the high byte of the rewound PC instead of A+data; for
        // PC=0x8000 that is 0x80, so both bits are clear.
        var tmp16h1 = (byte)(tmp16 >> 8) & 0b00001000;
        var tmp16h2 = (byte)(tmp16 >> 8) & 0b00100000;
        var z80FlagsTmp161 = (byte)(emulator.F & 0b11000001);
        z80FlagsTmp161 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
        z80FlagsTmp161 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16h1 != 0) << 3);
        z80FlagsTmp161 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16h2 != 0) << 5);
        emulator.F = z80FlagsTmp161;
        emulator.PC = tmp16;
        // The repeat path passes 13 where the stop path passes 8, and it also sets P/V because BC
        // is nonzero.
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Compares A with the byte at (HL) without changing A, increments HL and decrements BC. It
    /// stops when the byte matches or BC reaches 0, and otherwise rewinds PC.
    /// </summary>
    static int CPIR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from HL
        emulator.address = emulator.HL;
        emulator.HL++;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);

        // WZ is advanced by one per step. The stop branch stores this value, while the repeat
        // branch replaces it with PC-1.
        var tmp16 = emulator.WZ;
        ushort tmp16h;

        emulator.BC--;
        tmp16++;

        // latch holds the 8-bit result of A minus the byte and decides both the Z flag and whether
        // the loop stops.
        emulator.latch = (byte)(emulator.A - emulator.data);
        if (emulator.latch == 0 || emulator.BC == 0)
        {
            // The half-borrow bit, (A^data^latch)&0x10, is subtracted from the result before bits
            // 1 and 3 are taken. For A=0x40 and data=0x21: latch=0x1F, the xor is 0x7E, so H=1 and
            // tmp8=0x1E. Bit 3 is set, and bit 1 is set, which goes to bit 5.
            var tmp8 = emulator.latch - (((emulator.A ^ emulator.data ^ emulator.latch) & 0b00010000) >> 4);
            var tmp8l = tmp8 & 0b00001000;
            var tmp8h = tmp8 & 0b00000010;
            // N is always set. S comes from latch bit 7, C is kept, P/V reports whether BC is
            // still nonzero and Z reports a match.
            var z80FlagsTmp8 = (byte)0b00000010;
            z80FlagsTmp8 |= (byte)(emulator.latch & 0x80);
            z80FlagsTmp8 |= (byte)(emulator.F & 0b00000001);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l != 0) << 3);
            z80FlagsTmp8 |= (byte)((emulator.A ^ emulator.data ^ emulator.latch) & 0b00010000);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h != 0) << 5);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.latch == 0) << 6);
            emulator.F = z80FlagsTmp8;
            emulator.WZ = tmp16;
            return emulator.CompleteInstruction(true, 8);
        }

        // Taken only when the byte did not match and BC is nonzero. WZ becomes PC-1, PC becomes
        // PC-2, and bits 3 and 5 come from the high byte of the rewound PC instead of tmp8.
        tmp16h = emulator.PC;
        tmp16h--;
        tmp16 = tmp16h;
        tmp16h--;
        var tmp16l = (byte)(tmp16h >> 8) & 0b00001000;
        var tmp16h2 = (byte)(tmp16h >> 8) & 0b00100000;
        var z80FlagsTmp16 = (byte)0b00000010;
        z80FlagsTmp16 |= (byte)(emulator.latch & 0x80);
        z80FlagsTmp16 |= (byte)(emulator.F & 0b00000001);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16l != 0) << 3);
        z80FlagsTmp16 |= (byte)((emulator.A ^ emulator.data ^ emulator.latch) & 0b00010000);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16h2 != 0) << 5);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.latch == 0) << 6);
        emulator.F = z80FlagsTmp16;
        emulator.WZ = tmp16;
        emulator.PC = tmp16h;
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Reads a port into (HL), increments HL and decrements B. It repeats by rewinding PC until B
    /// reaches 0.
    /// </summary>
    static int INIR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from (C) [BC]
        emulator.address = emulator.BC;
        // The port address is the full BC, taken before B is decremented, and WZ is prepared as
        // that BC plus one.
        handler.OnActionRequired(Z80.ActionRequired.IORead, emulator.address, emulator.data);
        ushort tmp16 = (ushort)(emulator.BC + 1);

        // Because B is decremented before the test, entering with B=1 transfers one byte and
        // stops.
        emulator.B--;

        emulator.address = emulator.HL;
        emulator.HL++;
        handler.OnActionRequired(Z80.ActionRequired.MemoryWrite, emulator.address, emulator.data);

        byte z80FlagsTmp8;

        if (emulator.B == 0)
        {
            // The incoming byte is added to (C+1)&255. A sum above 255 sets both C and H, and bit
            // 7 of the byte, shifted down to bit 1, becomes N.
            var tmp8 = emulator.C + 1;
            var temp = emulator.data + (tmp8 & 255);
            // B is 0 in this branch, so bits 3, 5 and S come out clear and Z comes out set.
            var tmp8h = (emulator.B & 0b00001000) != 0;
            var tmp8l = (emulator.B & 0b00000010) != 0;
            var tmp16x = temp > 255;
            // P is set when the low three bits of the sum, xored with B, have an even bit count.
            // For data=0xF0 and C=0x20 the sum is 0x111 and 1^0=1 has one bit, so P is clear.
            var tmp8p = (~BitOperations.PopCount((uint)((temp & 0b111) ^ emulator.B)) & 1) == 1;

            z80FlagsTmp8 = (byte)(Unsafe.BitCast<bool, byte>(temp > 255));
            z80FlagsTmp8 |= (byte)((emulator.data & 0x80) >> 6);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h) << 3);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x) << 4);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l) << 5);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
            z80FlagsTmp8 |= (byte)(emulator.B & 0x80);
            emulator.F = z80FlagsTmp8;
            emulator.WZ = tmp16;
            return emulator.CompleteInstruction(true, 8);
        }

        // The repeat path rewinds PC by two, sets WZ to the new PC+1 and takes bits 3 and 5 from
        // the new PCH.
        emulator.PC -= 2;
        tmp16 = (ushort)(emulator.PC + 1);
        var tmp = emulator.C + 1;
        var temp2 = emulator.data + (tmp & 255);
        var tmp8h2 = (emulator.PCH & 0b00001000) != 0;
        var tmp8l2 = (emulator.PCH & 0b00100000) != 0;
        bool tmp8p2;
        bool tmp16x2;
        // H and the parity input depend on the carry and on bit 7 of the byte. With a carry and
        // bit 7 set, H tests (B&0xF)==0 and parity also includes (B-1)&7. With a carry and bit 7
        // clear, H tests (B&0xF)==0xF and parity uses (B+1)&7. Without a carry, H is clear and
        // parity uses B&7.
        if (temp2 > 255)
        {
            if ((emulator.data & 0x80) != 0)
            {
                tmp16x2 = (emulator.B & 0b1111) == 0;
                // Since & binds tighter than ^, this is parity1 ^ parity2 ^ 1, so P is set when
                // the two bit counts have the same parity. For B=0x10, data=0x90, C=0x7F: the sum
                // is 0x110, (0^0x10) has one bit and 7 has three bits, so P=1 and H=1.
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B - 1) & 0b111)) & 1 ^ 1) == 1;
            }
            else
            {
                tmp16x2 = (emulator.B & 0b1111) == 0b1111;
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B + 1) & 0b111)) & 1 ^ 1) == 1;
            }
        }
        else
        {
            tmp16x2 = false;
            tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)(emulator.B & 0b111)) & 1 ^ 1) == 1;
        }

        var z80FlagsTmp82 = (byte)(Unsafe.BitCast<bool, byte>(temp2 > 255));
        z80FlagsTmp82 |= (byte)((emulator.data & 0x80) >> 6);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p2) << 2);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h2) << 3);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x2) << 4);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l2) << 5);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        z80FlagsTmp82 |= (byte)(emulator.B & 0x80);
        emulator.F = z80FlagsTmp82;
        emulator.WZ = tmp16;
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Reads (HL), increments HL, decrements B and writes the byte to a port. It repeats by
    /// rewinding PC until B reaches 0.
    /// </summary>
    static int OTIR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from HL
        emulator.address = emulator.HL;
        emulator.HL++;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.B--;

        // Write to (C) [BC]
        emulator.address = (ushort)((emulator.B << 8) | emulator.C);
        handler.OnActionRequired(Z80.ActionRequired.IOWrite, emulator.address, emulator.data);
        ushort tmp16 = (ushort)(((emulator.B << 8) | emulator.C) + 1);

        byte z80FlagsTmp8;

        if (emulator.B == 0)
        {
            // The flag sum uses L after HL was incremented, in place of the C-based term the input
            // handlers use. The flag layout is otherwise computed the same way.
            var temp = emulator.data + (emulator.L & 255);
            var tmp8h = (emulator.B & 0b00001000) != 0;
            var tmp8l = (emulator.B & 0b00000010) != 0;
            var tmp16x = temp > 255;
            var tmp8p = (~BitOperations.PopCount((uint)((temp & 0b111) ^ emulator.B)) & 1) == 1;

            z80FlagsTmp8 = (byte)(Unsafe.BitCast<bool, byte>(temp > 255));
            z80FlagsTmp8 |= (byte)((emulator.data & 0x80) >> 6);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h) << 3);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x) << 4);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l) << 5);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
            z80FlagsTmp8 |= (byte)(emulator.B & 0x80);
            emulator.F = z80FlagsTmp8;
            emulator.WZ = tmp16;
            return emulator.CompleteInstruction(true, 8);
        }

        // Same repeat flag computation as the input handler, with the L-based sum.
        emulator.PC -= 2;
        tmp16 = (ushort)(emulator.PC + 1);
        var temp2 = emulator.data + (emulator.L & 255);
        var tmp8h2 = (emulator.PCH & 0b00001000) != 0;
        var tmp8l2 = (emulator.PCH & 0b00100000) != 0;
        bool tmp8p2;
        bool tmp16x2;
        if (temp2 > 255)
        {
            if ((emulator.data & 0x80) != 0)
            {
                tmp16x2 = (emulator.B & 0b1111) == 0;
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B - 1) & 0b111)) & 1 ^ 1) == 1;
            }
            else
            {
                tmp16x2 = (emulator.B & 0b1111) == 0b1111;
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B + 1) & 0b111)) & 1 ^ 1) == 1;
            }
        }
        else
        {
            tmp16x2 = false;
            tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)(emulator.B & 0b111)) & 1 ^ 1) == 1;
        }

        var z80FlagsTmp82 = (byte)(Unsafe.BitCast<bool, byte>(temp2 > 255));
        z80FlagsTmp82 |= (byte)((emulator.data & 0x80) >> 6);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p2) << 2);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h2) << 3);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x2) << 4);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l2) << 5);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        z80FlagsTmp82 |= (byte)(emulator.B & 0x80);
        emulator.F = z80FlagsTmp82;
        emulator.WZ = tmp16;
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Same as the incrementing copy above, except HL and DE are decremented. The flags, WZ and the
    /// PC rewind follow the same rules.
    /// </summary>
    static int LDDR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from HL
        emulator.address = emulator.HL;
        emulator.HL--;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);

        // Write to DE
        emulator.address = emulator.DE;
        emulator.DE--;
        handler.OnActionRequired(Z80.ActionRequired.MemoryWrite, emulator.address, emulator.data);

        ushort tmp16;
        var tmp16h = emulator.A + emulator.data;

        emulator.BC--;
        if (emulator.BC == 0)
        {
            var tmp8 = tmp16h & 0b00001000;
            var tmp8h = tmp16h & 0b00000010;
            var z80FlagsTmp8 = (byte)(emulator.F & 0b11000001);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8 != 0) << 3);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h != 0) << 5);
            emulator.F = z80FlagsTmp8;
            return emulator.CompleteInstruction(true, 8);
        }

        tmp16 = emulator.PC;
        tmp16--;
        emulator.WZ = tmp16;
        tmp16--;
        var tmp16h1 = (byte)(tmp16 >> 8) & 0b00001000;
        var tmp16h2 = (byte)(tmp16 >> 8) & 0b00100000;
        var z80FlagsTmp161 = (byte)(emulator.F & 0b11000001);
        z80FlagsTmp161 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
        z80FlagsTmp161 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16h1 != 0) << 3);
        z80FlagsTmp161 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16h2 != 0) << 5);
        emulator.F = z80FlagsTmp161;
        emulator.PC = tmp16;
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Decrementing form of the compare loop: HL is decremented, and WZ is decremented in place of
    /// incremented.
    /// </summary>
    static int CPDR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from HL
        emulator.address = emulator.HL;
        emulator.HL--;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);

        var tmp16 = emulator.WZ;
        ushort tmp16h;

        emulator.BC--;
        // In the stop branch WZ ends as the old WZ minus one. On repeat it is set to PC-1 exactly
        // as in the incrementing form.
        tmp16--;

        emulator.latch = (byte)(emulator.A - emulator.data);
        if (emulator.latch == 0 || emulator.BC == 0)
        {
            var tmp8 = emulator.latch - (((emulator.A ^ emulator.data ^ emulator.latch) & 0b00010000) >> 4);
            var tmp8l = tmp8 & 0b00001000;
            var tmp8h = tmp8 & 0b00000010;
            var z80FlagsTmp8 = (byte)0b00000010;
            z80FlagsTmp8 |= (byte)(emulator.latch & 0x80);
            z80FlagsTmp8 |= (byte)(emulator.F & 0b00000001);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l != 0) << 3);
            z80FlagsTmp8 |= (byte)((emulator.A ^ emulator.data ^ emulator.latch) & 0b00010000);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h != 0) << 5);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.latch == 0) << 6);
            emulator.F = z80FlagsTmp8;
            emulator.WZ = tmp16;
            return emulator.CompleteInstruction(true, 8);
        }

        tmp16h = emulator.PC;
        tmp16h--;
        tmp16 = tmp16h;
        tmp16h--;
        var tmp16l = (byte)(tmp16h >> 8) & 0b00001000;
        var tmp16h2 = (byte)(tmp16h >> 8) & 0b00100000;
        var z80FlagsTmp16 = (byte)0b00000010;
        z80FlagsTmp16 |= (byte)(emulator.latch & 0x80);
        z80FlagsTmp16 |= (byte)(emulator.F & 0b00000001);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16l != 0) << 3);
        z80FlagsTmp16 |= (byte)((emulator.A ^ emulator.data ^ emulator.latch) & 0b00010000);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16h2 != 0) << 5);
        z80FlagsTmp16 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.latch == 0) << 6);
        emulator.F = z80FlagsTmp16;
        emulator.WZ = tmp16;
        emulator.PC = tmp16h;
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Decrementing form of the port-input loop: HL is decremented, WZ is BC-1, and the flag sum
    /// uses (C-1)&amp;255.
    /// </summary>
    static int INDR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from (C) [BC]
        emulator.address = emulator.BC;
        handler.OnActionRequired(Z80.ActionRequired.IORead, emulator.address, emulator.data);
        // Taken from BC before B is decremented; for BC=0x1000 WZ becomes 0x0FFF.
        ushort tmp16 = (ushort)(emulator.BC - 1);

        emulator.B--;

        emulator.address = emulator.HL;
        emulator.HL--;
        handler.OnActionRequired(Z80.ActionRequired.MemoryWrite, emulator.address, emulator.data);

        byte z80FlagsTmp8;

        if (emulator.B == 0)
        {
            // For C=0, C-1 is -1 and the &255 keeps 0xFF, so the sum is data+0xFF.
            var tmp8 = emulator.C - 1;
            var temp = emulator.data + (tmp8 & 255);
            var tmp8h = (emulator.B & 0b00001000) != 0;
            var tmp8l = (emulator.B & 0b00000010) != 0;
            var tmp16x = temp > 255;
            var tmp8p = (~BitOperations.PopCount((uint)((temp & 0b111) ^ emulator.B)) & 1) == 1;

            z80FlagsTmp8 = (byte)(Unsafe.BitCast<bool, byte>(temp > 255));
            z80FlagsTmp8 |= (byte)((emulator.data & 0x80) >> 6);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h) << 3);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x) << 4);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l) << 5);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
            z80FlagsTmp8 |= (byte)(emulator.B & 0x80);
            emulator.F = z80FlagsTmp8;
            emulator.WZ = tmp16;
            return emulator.CompleteInstruction(true, 8);
        }

        emulator.PC -= 2;
        tmp16 = (ushort)(emulator.PC + 1);
        var tmp = emulator.C - 1;
        var temp2 = emulator.data + (tmp & 255);
        var tmp8h2 = (emulator.PCH & 0b00001000) != 0;
        var tmp8l2 = (emulator.PCH & 0b00100000) != 0;
        bool tmp8p2;
        bool tmp16x2;
        if (temp2 > 255)
        {
            if ((emulator.data & 0x80) != 0)
            {
                tmp16x2 = (emulator.B & 0b1111) == 0;
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B - 1) & 0b111)) & 1 ^ 1) == 1;
            }
            else
            {
                tmp16x2 = (emulator.B & 0b1111) == 0b1111;
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B + 1) & 0b111)) & 1 ^ 1) == 1;
            }
        }
        else
        {
            tmp16x2 = false;
            tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)(emulator.B & 0b111)) & 1 ^ 1) == 1;
        }

        var z80FlagsTmp82 = (byte)(Unsafe.BitCast<bool, byte>(temp2 > 255));
        z80FlagsTmp82 |= (byte)((emulator.data & 0x80) >> 6);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p2) << 2);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h2) << 3);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x2) << 4);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l2) << 5);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        z80FlagsTmp82 |= (byte)(emulator.B & 0x80);
        emulator.F = z80FlagsTmp82;
        emulator.WZ = tmp16;
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Decrementing form of the port-output loop: HL is decremented and WZ is the port address
    /// minus one.
    /// </summary>
    static int OTDR<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from HL
        emulator.address = emulator.HL;
        emulator.HL--;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.B--;

        // Write to (C) [BC]
        emulator.address = (ushort)((emulator.B << 8) | emulator.C);
        handler.OnActionRequired(Z80.ActionRequired.IOWrite, emulator.address, emulator.data);
        // The port address already uses the decremented B; for B=0x01 on entry and C=0x40, the
        // port is 0x0040 and WZ becomes 0x003F.
        ushort tmp16 = (ushort)(((emulator.B << 8) | emulator.C) - 1);

        byte z80FlagsTmp8;

        if (emulator.B == 0)
        {
            // L here is the low byte of HL after the decrement.
            var temp = emulator.data + (emulator.L & 255);
            var tmp8h = (emulator.B & 0b00001000) != 0;
            var tmp8l = (emulator.B & 0b00000010) != 0;
            var tmp16x = temp > 255;
            var tmp8p = (~BitOperations.PopCount((uint)((temp & 0b111) ^ emulator.B)) & 1) == 1;

            z80FlagsTmp8 = (byte)(Unsafe.BitCast<bool, byte>(temp > 255));
            z80FlagsTmp8 |= (byte)((emulator.data & 0x80) >> 6);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p) << 2);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h) << 3);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x) << 4);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l) << 5);
            z80FlagsTmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
            z80FlagsTmp8 |= (byte)(emulator.B & 0x80);
            emulator.F = z80FlagsTmp8;
            emulator.WZ = tmp16;
            return emulator.CompleteInstruction(true, 8);
        }

        emulator.PC -= 2;
        tmp16 = (ushort)(emulator.PC + 1);
        var temp2 = emulator.data + (emulator.L & 255);
        var tmp8h2 = (emulator.PCH & 0b00001000) != 0;
        var tmp8l2 = (emulator.PCH & 0b00100000) != 0;
        bool tmp8p2;
        bool tmp16x2;
        if (temp2 > 255)
        {
            if ((emulator.data & 0x80) != 0)
            {
                tmp16x2 = (emulator.B & 0b1111) == 0;
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B - 1) & 0b111)) & 1 ^ 1) == 1;
            }
            else
            {
                tmp16x2 = (emulator.B & 0b1111) == 0b1111;
                tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)((emulator.B + 1) & 0b111)) & 1 ^ 1) == 1;
            }
        }
        else
        {
            tmp16x2 = false;
            tmp8p2 = (BitOperations.PopCount((uint)((temp2 & 0b111) ^ emulator.B)) & 1 ^ BitOperations.PopCount((byte)(emulator.B & 0b111)) & 1 ^ 1) == 1;
        }

        var z80FlagsTmp82 = (byte)(Unsafe.BitCast<bool, byte>(temp2 > 255));
        z80FlagsTmp82 |= (byte)((emulator.data & 0x80) >> 6);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8p2) << 2);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8h2) << 3);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp16x2) << 4);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(tmp8l2) << 5);
        z80FlagsTmp82 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        z80FlagsTmp82 |= (byte)(emulator.B & 0x80);
        emulator.F = z80FlagsTmp82;
        emulator.WZ = tmp16;
        return emulator.CompleteInstruction(true, 13);
    }

    /// <summary>
    /// Adds BC to IY with a 16-bit result; the carry out of bit 15 goes to C.
    /// </summary>
    static int ADD_IY_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        var reg16 = emulator.IY;
        var src16 = emulator.BC;
        // The sum is kept as an int so bit 16 still holds the carry; only the low 16 bits are
        // stored back into IY.
        var tmp16 = reg16 + src16;
        var tmp16h = tmp16 >> 8;

        emulator.IY = (ushort)tmp16;
        // WZ gets the value IY had before the addition, plus one.
        emulator.WZ = (ushort)(reg16 + 1);
        var z80FlagsTmp16 = tmp16h & 0b00001000 | tmp16h & 0b00100000;
        // S, Z and P/V are kept and N is cleared. H is the carry into bit 12, found from bit 12 of
        // reg^sum^src. For IY=0x0FFF and BC=0x0001 the sum is 0x1000, so H=1 and C=0, and bits 3
        // and 5 come from 0x10, which leaves both clear.
        z80FlagsTmp16 |= emulator.F & 0b11000100;
        z80FlagsTmp16 |= tmp16 >> 16 & 0b00000001;
        z80FlagsTmp16 |= ((reg16 ^ tmp16 ^ src16) & 0x1000) >> 8;
        emulator.F = (byte)z80FlagsTmp16;

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Same computation as the BC form, with DE as the source.
    /// </summary>
    static int ADD_IY_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        var reg16 = emulator.IY;
        var src16 = emulator.DE;
        var tmp16 = reg16 + src16;
        var tmp16h = tmp16 >> 8;

        emulator.IY = (ushort)tmp16;
        emulator.WZ = (ushort)(reg16 + 1);
        var z80FlagsTmp16 = tmp16h & 0b00001000 | tmp16h & 0b00100000;
        z80FlagsTmp16 |= emulator.F & 0b11000100;
        z80FlagsTmp16 |= tmp16 >> 16 & 0b00000001;
        z80FlagsTmp16 |= ((reg16 ^ tmp16 ^ src16) & 0x1000) >> 8;
        emulator.F = (byte)z80FlagsTmp16;

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Loads IY from the two bytes following the opcode, low byte first, and advances PC past them.
    /// </summary>
    static int LD_IY_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from PC.
        emulator.address = emulator.PC;
        // The second operand address is computed in a ushort, so PC=0xFFFF reads the high byte
        // from 0x0000. PC itself is written only after both reads.
        ushort tmp16 = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte tmp8 = emulator.data;

        // Read from PC + 1.
        emulator.address = tmp16;
        tmp16++;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte tmp8h = emulator.data;

        emulator.PC = tmp16;
        // For bytes 0x34 then 0x12 this gives IY=0x1234.
        emulator.IY = (ushort)(tmp8h << 8 | tmp8);

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Reads a two-byte address nn (low byte first) after the opcode, stores IYL at nn and IYH at
    /// nn+1, then advances PC by two.
    /// </summary>
    static int LD_nn_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from PC.
        emulator.address = emulator.PC;
        ushort tmp16 = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte tmp8 = emulator.data;

        // Read from PC + 1.
        emulator.address = tmp16;
        tmp16++;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte tmp8h = emulator.data;

        emulator.address = (ushort)(tmp8h << 8 | tmp8);
        emulator.data = emulator.IYL;
        // nn+1 is cast to ushort, so nn=0xFFFF writes IYH to 0x0000. The same value becomes WZ.
        ushort tmp161 = (ushort)((tmp8h << 8 | tmp8) + 1);
        handler.OnActionRequired(Z80.ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.address = tmp161;
        emulator.data = emulator.IYH;
        handler.OnActionRequired(Z80.ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.PC = tmp16;
        emulator.WZ = tmp161;

        return emulator.CompleteInstruction(false, 12);
    }

    /// <summary>
    /// Increments IY with no flag change; 0xFFFF wraps to 0.
    /// </summary>
    static int INC_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        emulator.IY++;

        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Increments IYH and rebuilds every flag except C from the new value, with N clear. P/V marks
    /// overflow (the result is 0x80) and H marks a carry from bit 3 (the low nibble is now 0). For
    /// 0x7F to 0x80, S, P/V and H are set and Z is clear.
    /// </summary>
    static int INC_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        emulator.IYH++;

        var tmp8 = emulator.IYH & 0b00001000 | emulator.IYH & 0b00100000;
        tmp8 |= (byte)(emulator.F & 0b00000001);
        tmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.IYH == 0x80) << 2);
        tmp8 |= (byte)(Unsafe.BitCast<bool, byte>((emulator.IYH & 0x0F) == 0) << 4);
        tmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.IYH == 0) << 6);
        tmp8 |= (byte)(emulator.IYH & 0x80);
        emulator.F = (byte)tmp8;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Decrements IYH and sets N. P/V marks overflow (the result is 0x7F) and H marks a borrow into
    /// bit 3 (the low nibble is now 0xF). For 0x80 to 0x7F, P/V and H are set and S and Z are
    /// clear; C is kept.
    /// </summary>
    static int DEC_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        emulator.IYH--;

        var tmp8 = (byte)0b00000010;
        tmp8 |= (byte)(emulator.IYH & 0b00001000 | emulator.IYH & 0b00100000);
        tmp8 |= (byte)(emulator.F & 0b00000001);
        tmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.IYH == 0x7f) << 2);
        tmp8 |= (byte)(Unsafe.BitCast<bool, byte>((emulator.IYH & 0x0F) == 0x0F) << 4);
        tmp8 |= (byte)(Unsafe.BitCast<bool, byte>(emulator.IYH == 0) << 6);
        tmp8 |= (byte)(emulator.IYH & 0x80);
        emulator.F = tmp8;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Loads IYH from the byte at PC and advances PC by one; IYL and the flags are untouched.
    /// </summary>
    static int LD_IYH_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        // Read from PC.
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(Z80.ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.IYH = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Doubles IY using the same flag rules as the other 16-bit additions. For IY=0x8000 the sum is
    /// 0x10000, so IY becomes 0, C=1, H=0, and WZ gets 0x8001.
    /// </summary>
    static int ADD_IY_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = Z80InstructionEmulator.OpcodeStepTableNoPrefix;

        var reg16 = emulator.IY;
        var src16 = emulator.IY;
        var tmp16 = reg16 + src16;
        var tmp16h = tmp16 >> 8;

        emulator.IY = (ushort)tmp16;
        emulator.WZ = (ushort)(reg16 + 1);
        var z80FlagsTmp16 = tmp16h & 0b00001000 | tmp16h & 0b00100000;
        z80FlagsTmp16 |= emulator.F & 0b11000100;
        z80FlagsTmp16 |= tmp16 >> 16 & 0b00000001;
        z80FlagsTmp16 |= ((reg16 ^ tmp16 ^ src16) & 0x1000) >> 8;
        emulator.F = (byte)z80FlagsTmp16;

        return emulator.CompleteInstruction(true, 7);
    }
}
