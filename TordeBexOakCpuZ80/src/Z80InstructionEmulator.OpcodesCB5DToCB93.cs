/*
 * Carries out Z80 CB-prefixed bit instructions: BIT tests of bits 3 to 7 and RES clears of bits 0
 * to 2, each on one register or on the byte addressed by HL. Each handler is a static generic
 * method that takes the emulator and a bus handler by reference, so the handler type may be a ref
 * struct. Each one first points opcodeStepTable at OpcodeStepTableNoPrefix, then works on the
 * emulator's register fields, and returns the result of CompleteInstruction. The (HL) forms reach
 * memory only through handler.OnActionRequired, using the shared address and data fields.
 */
using System.Runtime.CompilerServices;

// ReSharper disable InconsistentNaming - The tables are named to match the opcode structure.

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// BIT 3,L tests bit 3 (mask 0x08) of L and rebuilds F; L is unchanged. F is built in an int
    /// and stored once: bit 4 is always set, bit 1 is always clear, bits 5 and 3 are copied from L,
    /// the carry is kept, and bits 6 and 2 are both set when the tested bit is zero. Example: L =
    /// 0x2C gives F = 0x38 plus the old carry; L = 0x20 gives F = 0x74 plus the old carry.
    /// </summary>
    private static int BIT_0x03_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // The step table is reset before any other work, so the next dispatch goes through the
        // unprefixed table rather than the table that led here.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // value keeps only the tested bit, so it is either 0 or 0x08; apart from bits 5 and 3
        // below, no other bit of L affects F.
        int value = emulator.L & 0x08;
        // Starting at 0x10 means bit 4 of F is always set by BIT, and any bit not ORed in below,
        // including bit 1, ends up clear.
        int newF = 0x10;
        newF |= emulator.L & 0x28;
        // With mask 0x08, value & 0x80 is always 0, so bit 7 of F is cleared here; this line only
        // has an effect in the bit 7 handlers.
        newF |= value & 0x80;
        // The carry, bit 0, is the only bit kept from the old F.
        newF |= emulator.F & 0x01;
        // Unsafe.BitCast turns the comparison into a 0 or 1 byte, so this shift sets bit 2 and the
        // next line sets bit 6 without branching; both bits follow the same test.
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        // The narrowing cast loses nothing, since every piece ORed in fits in eight bits.
        emulator.F = (byte)newF;

        // BIT handlers, which rewrite F, pass true to CompleteInstruction; the RES handlers, which
        // never touch F, pass false.
        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 3,(HL) uses the same flag rules as the register forms, but the tested byte comes from
    /// memory at HL, and bits 5 and 3 of F are taken from W rather than from that byte. The memory
    /// byte is never written back.
    /// </summary>
    private static int BIT_0x03_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The address is stored in the emulator field before the read, so the handler receives HL
        // through that field.
        emulator.address = emulator.HL;
        // The read is requested through the bus handler, and the test below uses emulator.data as
        // the byte once this call returns.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        int value = emulator.data & 0x08;
        int newF = 0x10;
        // Unlike the register forms, bits 5 and 3 come from W, so the memory byte only decides
        // bits 7, 6 and 2. Example: W = 0x28 and data = 0x00 give F = 0x7C plus the old carry.
        newF |= emulator.W & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        // The memory forms pass 4 as a second argument to CompleteInstruction, where the register
        // forms pass none.
        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// BIT 3,A uses A both for the tested bit and for bits 5 and 3. Example: A = 0x08 gives F =
    /// 0x18 plus the old carry, with bits 6 and 2 clear.
    /// </summary>
    private static int BIT_0x03_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.A & 0x08;
        int newF = 0x10;
        newF |= emulator.A & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 4,B uses mask 0x10. F already starts at 0x10, so a set bit 4 in B does not change F bit
    /// 4; it only keeps bits 6 and 2 clear. Example: B = 0x10 gives F = 0x10 plus carry, and B =
    /// 0x00 gives F = 0x54 plus carry.
    /// </summary>
    private static int BIT_0x04_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.B & 0x10;
        int newF = 0x10;
        newF |= emulator.B & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 4,C takes the tested bit and bits 5 and 3 from C. Example: C = 0xFF gives F = 0x38 plus
    /// carry, because 0xFF &amp; 0x28 is 0x28 and the tested bit is set.
    /// </summary>
    private static int BIT_0x04_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.C & 0x10;
        int newF = 0x10;
        newF |= emulator.C & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 4,D: with D = 0x08, bit 4 is clear, so F = 0x5C plus carry; bit 3 is copied from D and
    /// bits 6 and 2 are set.
    /// </summary>
    private static int BIT_0x04_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.D & 0x10;
        int newF = 0x10;
        newF |= emulator.D & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 4,E: bit 7 of F stays clear for any E, because value can only be 0 or 0x10.
    /// </summary>
    private static int BIT_0x04_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.E & 0x10;
        int newF = 0x10;
        newF |= emulator.E & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 4,H changes only F; H keeps its value, and bits 5 and 3 of F mirror bits 5 and 3 of H.
    /// </summary>
    private static int BIT_0x04_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.H & 0x10;
        int newF = 0x10;
        newF |= emulator.H & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 4,L example: L = 0x30 gives value 0x10 and F = 0x30 plus carry, with bit 5 from L and
    /// bit 4 fixed.
    /// </summary>
    private static int BIT_0x04_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.L & 0x10;
        int newF = 0x10;
        newF |= emulator.L & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 4,(HL): the byte at HL decides whether bits 6 and 2 are set, while bits 5 and 3 come
    /// from W. Example: data = 0x10 and W = 0x00 give F = 0x10 plus carry.
    /// </summary>
    private static int BIT_0x04_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        // The read comes before any use of data, so the mask below applies to the value handled by
        // this request.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        int value = emulator.data & 0x10;
        int newF = 0x10;
        newF |= emulator.W & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// BIT 4,A example: A = 0x2F has bit 4 clear, so F = 0x10 | 0x28 | 0x44 = 0x7C plus carry.
    /// </summary>
    private static int BIT_0x04_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.A & 0x10;
        int newF = 0x10;
        newF |= emulator.A & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 5,B: mask 0x20 falls inside the 0x28 copy, so when bit 5 of B is set, F bit 5 is set and
    /// bits 6 and 2 are clear. Example: B = 0x20 gives F = 0x30 plus carry.
    /// </summary>
    private static int BIT_0x05_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.B & 0x20;
        int newF = 0x10;
        newF |= emulator.B & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 5,C example: C = 0x08 has bit 5 clear, so F = 0x5C plus carry, with bit 3 copied from C.
    /// </summary>
    private static int BIT_0x05_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.C & 0x20;
        int newF = 0x10;
        newF |= emulator.C & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 5,D: for these register forms, F bit 5 is set exactly when the tested bit is set, and
    /// bits 6 and 2 are then clear.
    /// </summary>
    private static int BIT_0x05_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.D & 0x20;
        int newF = 0x10;
        newF |= emulator.D & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 5,E follows the same assembly; E = 0x00 gives F = 0x54 plus carry.
    /// </summary>
    private static int BIT_0x05_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.E & 0x20;
        int newF = 0x10;
        newF |= emulator.E & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 5,H tests mask 0x20 in H; only F is written.
    /// </summary>
    private static int BIT_0x05_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.H & 0x20;
        int newF = 0x10;
        newF |= emulator.H & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 5,L tests mask 0x20 in L; L = 0xFF gives F = 0x38 plus carry.
    /// </summary>
    private static int BIT_0x05_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.L & 0x20;
        int newF = 0x10;
        newF |= emulator.L & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 5,(HL): bits 5 and 3 come from W, so F bit 5 can differ from the tested memory bit.
    /// Example: data = 0x20 and W = 0x00 give F = 0x10 plus carry, with bits 6 and 2 clear.
    /// </summary>
    private static int BIT_0x05_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        int value = emulator.data & 0x20;
        int newF = 0x10;
        newF |= emulator.W & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// BIT 5,A tests mask 0x20 in A; A = 0x28 gives F = 0x38 plus carry.
    /// </summary>
    private static int BIT_0x05_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.A & 0x20;
        int newF = 0x10;
        newF |= emulator.A & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 6,B: mask 0x40 matches the position of F bit 6, but that flag comes from value == 0, so
    /// a set bit 6 in B clears F bit 6. Example: B = 0x40 gives F = 0x10 plus carry, and B = 0x00
    /// gives F = 0x54 plus carry.
    /// </summary>
    private static int BIT_0x06_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.B & 0x40;
        int newF = 0x10;
        newF |= emulator.B & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 6,C tests mask 0x40 in C; C = 0x28 leaves the bit clear and gives F = 0x7C plus carry.
    /// </summary>
    private static int BIT_0x06_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.C & 0x40;
        int newF = 0x10;
        newF |= emulator.C & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 6,D: bit 7 of F stays clear, because 0x40 &amp; 0x80 is zero.
    /// </summary>
    private static int BIT_0x06_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.D & 0x40;
        int newF = 0x10;
        newF |= emulator.D & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 6,E tests mask 0x40 in E; only F is written.
    /// </summary>
    private static int BIT_0x06_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.E & 0x40;
        int newF = 0x10;
        newF |= emulator.E & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 6,H example: H = 0xC0 gives value 0x40 and F = 0x10 plus carry, because H &amp; 0x28 is
    /// 0.
    /// </summary>
    private static int BIT_0x06_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.H & 0x40;
        int newF = 0x10;
        newF |= emulator.H & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 6,L tests mask 0x40 in L, with bits 5 and 3 from L.
    /// </summary>
    private static int BIT_0x06_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.L & 0x40;
        int newF = 0x10;
        newF |= emulator.L & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 6,(HL) tests mask 0x40 in the byte at HL, with bits 5 and 3 from W and the memory byte
    /// left unwritten.
    /// </summary>
    private static int BIT_0x06_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        int value = emulator.data & 0x40;
        int newF = 0x10;
        newF |= emulator.W & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// BIT 6,A tests mask 0x40 in A; A = 0x00 gives F = 0x54 plus carry.
    /// </summary>
    private static int BIT_0x06_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.A & 0x40;
        int newF = 0x10;
        newF |= emulator.A & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 7,B is the one test where value &amp; 0x80 can set F bit 7. Example: B = 0x80 gives F =
    /// 0x90 plus carry; B = 0x7F gives value 0 and F = 0x7C plus carry.
    /// </summary>
    private static int BIT_0x07_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.B & 0x80;
        int newF = 0x10;
        newF |= emulator.B & 0x28;
        // Here value & 0x80 equals value, so F bit 7 mirrors bit 7 of B.
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 7,C: C = 0xA8 gives F = 0x10 | 0x28 | 0x80 = 0xB8 plus carry.
    /// </summary>
    private static int BIT_0x07_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.C & 0x80;
        int newF = 0x10;
        newF |= emulator.C & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 7,D: F bits 7 and 6 are never both set, since one needs the tested bit set and the other
    /// needs it clear.
    /// </summary>
    private static int BIT_0x07_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.D & 0x80;
        int newF = 0x10;
        newF |= emulator.D & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 7,E tests mask 0x80 in E, with F bit 7 copied from it.
    /// </summary>
    private static int BIT_0x07_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.E & 0x80;
        int newF = 0x10;
        newF |= emulator.E & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 7,H tests mask 0x80 in H; H = 0x00 gives F = 0x54 plus carry.
    /// </summary>
    private static int BIT_0x07_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.H & 0x80;
        int newF = 0x10;
        newF |= emulator.H & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 7,L tests mask 0x80 in L; only F is written.
    /// </summary>
    private static int BIT_0x07_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.L & 0x80;
        int newF = 0x10;
        newF |= emulator.L & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// BIT 7,(HL): F bit 7 mirrors bit 7 of the memory byte, while bits 5 and 3 come from W.
    /// Example: data = 0x80 and W = 0x08 give F = 0x98 plus carry.
    /// </summary>
    private static int BIT_0x07_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        int value = emulator.data & 0x80;
        int newF = 0x10;
        newF |= emulator.W & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// BIT 7,A tests mask 0x80 in A; A = 0xFF gives F = 0xB8 plus carry.
    /// </summary>
    private static int BIT_0x07_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        int value = emulator.A & 0x80;
        int newF = 0x10;
        newF |= emulator.A & 0x28;
        newF |= value & 0x80;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 2;
        newF |= Unsafe.BitCast<bool, byte>(value == 0) << 6;

        emulator.F = (byte)newF;

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// RES 0,B clears bit 0 of B and leaves every other register, F included, unchanged. Example: B
    /// = 0x0F becomes 0x0E, and B = 0x0E stays 0x0E.
    /// </summary>
    private static int RES_0x00_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // unchecked is needed because ~0x01 is the int -2, a constant outside byte range; the cast
        // gives mask 0xFE.
        emulator.B &= unchecked((byte)~0x01);

        // false here, where BIT passes true, goes with F being left as it was.
        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x00_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.C &= unchecked((byte)~0x01);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x00_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.D &= unchecked((byte)~0x01);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x00_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.E &= unchecked((byte)~0x01);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x00_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.H &= unchecked((byte)~0x01);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x00_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.L &= unchecked((byte)~0x01);

        return emulator.CompleteInstruction(false);
    }

    /// <summary>
    /// RES 0,(HL) is a read-modify-write of the byte at HL, and the order of read, clear and write
    /// must stay as written.
    /// </summary>
    private static int RES_0x00_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.HL;

        // The read comes first so that emulator.data holds the memory byte before the mask is
        // applied.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Only bit 0 of the fetched byte changes; data = 0x81 becomes 0x80.
        emulator.data &= unchecked((byte)~0x01);
        // The write reuses the same address field, so the modified byte goes back to HL.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // The memory form passes 7 as a second argument, where the register forms pass none.
        return emulator.CompleteInstruction(false, 7);
    }

    private static int RES_0x00_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // A &= 0xFE clears bit 0 of A; A = 0x01 becomes 0x00 with no flag change.
        emulator.A &= unchecked((byte)~0x01);

        return emulator.CompleteInstruction(false);
    }

    /// <summary>
    /// RES 1,B uses mask 0xFD. Example: B = 0xFF becomes 0xFD.
    /// </summary>
    private static int RES_0x01_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B &= unchecked((byte)~0x02);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x01_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // C &= 0xFD; C = 0x02 becomes 0x00, and a byte that already has bit 1 clear is unchanged.
        emulator.C &= unchecked((byte)~0x02);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x01_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // D &= 0xFD clears only bit 1 of D.
        emulator.D &= unchecked((byte)~0x02);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x01_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // E &= 0xFD clears only bit 1 of E.
        emulator.E &= unchecked((byte)~0x02);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x01_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // H &= 0xFD; note that this changes HL, which the (HL) forms read as an address.
        emulator.H &= unchecked((byte)~0x02);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x01_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // L &= 0xFD; like the H form, this changes the HL address used by the memory forms.
        emulator.L &= unchecked((byte)~0x02);

        return emulator.CompleteInstruction(false);
    }

    /// <summary>
    /// RES 1,(HL) follows the same read, clear and write sequence as RES 0,(HL), with mask 0xFD.
    /// </summary>
    private static int RES_0x01_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.HL;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // data = 0x03 becomes 0x01 before it is written back.
        emulator.data &= unchecked((byte)~0x02);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 7);
    }

    private static int RES_0x01_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // A &= 0xFD clears bit 1 of A and leaves F as it was.
        emulator.A &= unchecked((byte)~0x02);

        return emulator.CompleteInstruction(false);
    }

    /// <summary>
    /// RES 2,B uses mask 0xFB. Example: B = 0x04 becomes 0x00, and B = 0xFF becomes 0xFB.
    /// </summary>
    private static int RES_0x02_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B &= unchecked((byte)~0x04);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x02_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // C &= 0xFB clears only bit 2 of C.
        emulator.C &= unchecked((byte)~0x04);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x02_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // D &= 0xFB clears only bit 2 of D.
        emulator.D &= unchecked((byte)~0x04);

        return emulator.CompleteInstruction(false);
    }

    private static int RES_0x02_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // E &= 0xFB; E = 0x06 becomes 0x02.
        emulator.E &= unchecked((byte)~0x04);

        return emulator.CompleteInstruction(false);
    }
}
