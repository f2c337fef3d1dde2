/*
 * Carries out the Z80 bit-reset (RES) and bit-set (SET) instructions, each acting on one register
 * byte or on the byte at the address held in HL. Every handler has the same three-step shape. It
 * first points the emulator back at the unprefixed opcode step table, then changes a single bit,
 * then returns the result of CompleteInstruction. Register forms touch only the register field and
 * ignore the bus handler. HL forms read from and then write to one address through the bus
 * handler. No handler here touches any flag, so the flags after each instruction are whatever they
 * were before it.
 */
namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Clears bit 2 of H by ANDing with 251 (binary 11111011), the only mask value with bit 2 zero
    /// and every other bit one. For example, H = 0xFF becomes 0xFB, and H = 0x04 becomes 0x00. The
    /// handler parameter goes unused in the register forms, but it keeps the signature identical to
    /// the memory forms.
    /// </summary>
    private static int RES_0x02_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // The step table is replaced before the bit change, so whichever table routed execution
        // here, the emulator's next dispatch goes through OpcodeStepTableNoPrefix.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // A compound AND on the byte field leaves the other seven bits as they were. If bit 2 is
        // already clear the value does not change, so running the instruction twice gives the same
        // result as running it once.
        emulator.H &= 251;
        // Register forms pass 0 as the second argument, while the HL forms pass 7. That argument
        // is the only difference in how the two kinds finish.
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-2 clear for L. For example, L = 0x2E has bit 2 (value 4) set, so 0x2E &amp; 0xFB gives
    /// 0x2A.
    /// </summary>
    private static int RES_0x02_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 251;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Read-modify-write of bit 2 in the byte that HL points to. The address is latched, a
    /// MemoryRead request goes to the bus handler, the bit is cleared in data, and a MemoryWrite
    /// request sends the result back. Because the handler is taken by ref and may be a ref struct,
    /// state it changes during either call stays in the caller's instance.
    /// </summary>
    private static int RES_0x02_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Both bus requests below take emulator.address rather than reading HL again, so the read
        // and the write always name the same location.
        emulator.address = emulator.HL;
        // emulator.data is passed as it stands before the read. The mask on the next line works on
        // whatever emulator.data holds once this call returns.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Example: with HL = 0x4000 and 0x0F read from it, data becomes 0x0F & 0xFB = 0x0B, and
        // 0x0B is what gets written back to 0x4000.
        emulator.data &= 251;
        // The write has to follow the mask. Putting it before the AND would store the unmodified
        // byte and lose the change.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Passes 7 rather than the 0 used by the register forms, matching every other HL handler
        // in this file.
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-2 clear on the accumulator. For example, A = 0x07 becomes 0x03, and A = 0xFB is left as
    /// 0xFB.
    /// </summary>
    private static int RES_0x02_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 251;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 group: mask 247 (binary 11110111, 255 minus 8). For example, B = 0x08 becomes 0x00,
    /// while B = 0xF7 is unchanged because bit 3 is already clear.
    /// </summary>
    private static int RES_0x03_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Only the B field is written, and neither C nor the bus handler is involved.
        emulator.B &= 247;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 clear for C. For example, C = 0xFF becomes 0xF7.
    /// </summary>
    private static int RES_0x03_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 247;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 clear for D. For example, D = 0x3C (bit 3 set) becomes 0x34.
    /// </summary>
    private static int RES_0x03_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 247;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 clear for E. For example, E = 0x09 becomes 0x01.
    /// </summary>
    private static int RES_0x03_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 247;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 clear for H. Only the high byte of HL changes, so HL = 0x0800 becomes 0x0000.
    /// </summary>
    private static int RES_0x03_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 247;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 clear for L. Only the low byte of HL changes, so HL = 0x12FF becomes 0x12F7.
    /// </summary>
    private static int RES_0x03_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 247;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Same read-modify-write sequence as the bit-2 memory form, but with mask 247. For example,
    /// 0x88 read from HL becomes 0x80 before it is written back.
    /// </summary>
    private static int RES_0x03_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The mask applies to the byte the read left in emulator.data, not to any register.
        emulator.data &= 247;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Passes 7 as the other HL forms do, where the register forms pass 0.
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-3 clear on the accumulator. For example, A = 0x0F becomes 0x07.
    /// </summary>
    private static int RES_0x03_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 247;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 group: mask 239 (binary 11101111, 255 minus 16). For example, B = 0x1F becomes 0x0F.
    /// </summary>
    private static int RES_0x04_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B &= 239;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 clear for C. For example, C = 0x10 becomes 0x00.
    /// </summary>
    private static int RES_0x04_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 239;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 clear for D. For example, D = 0xEF is unchanged because bit 4 is already zero.
    /// </summary>
    private static int RES_0x04_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 239;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 clear for E. For example, E = 0x35 becomes 0x25.
    /// </summary>
    private static int RES_0x04_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 239;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 clear for H. For example, HL = 0x1000 becomes 0x0000.
    /// </summary>
    private static int RES_0x04_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 239;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 clear for L. For example, HL = 0xAA1F becomes 0xAA0F.
    /// </summary>
    private static int RES_0x04_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 239;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 4. For example, 0x30 read from HL becomes 0x20 and is stored at the same
    /// address.
    /// </summary>
    private static int RES_0x04_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The latch comes before both bus calls. A handler that sees the read at one address
        // therefore sees the write at that same address.
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 239;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-4 clear on the accumulator. For example, A = 0xFF becomes 0xEF.
    /// </summary>
    private static int RES_0x04_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 239;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 group: mask 223 (binary 11011111, 255 minus 32). For example, B = 0x20 becomes 0x00.
    /// </summary>
    private static int RES_0x05_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B &= 223;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 clear for C. For example, C = 0x7F becomes 0x5F.
    /// </summary>
    private static int RES_0x05_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 223;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 clear for D. For example, D = 0x1F is unchanged because bit 5 is already clear.
    /// </summary>
    private static int RES_0x05_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 223;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 clear for E. For example, E = 0x60 becomes 0x40.
    /// </summary>
    private static int RES_0x05_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 223;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 clear for H. For example, HL = 0x2000 becomes 0x0000.
    /// </summary>
    private static int RES_0x05_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 223;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 clear for L. For example, L = 0xE0 becomes 0xC0.
    /// </summary>
    private static int RES_0x05_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 223;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 5. For example, 0xFF read from HL becomes 0xDF.
    /// </summary>
    private static int RES_0x05_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Only bit 5 of the byte that was read is cleared, so all other bits go back to memory
        // unchanged.
        emulator.data &= 223;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-5 clear on the accumulator. For example, A = 0x61 becomes 0x41.
    /// </summary>
    private static int RES_0x05_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 223;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-6 group: mask 191 (binary 10111111, 255 minus 64). For example, B = 0x40 becomes 0x00.
    /// </summary>
    private static int RES_0x06_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B &= 191;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-6 clear for C. For example, C = 0xC0 becomes 0x80.
    /// </summary>
    private static int RES_0x06_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 191;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-6 clear for D. For example, D = 0x7F becomes 0x3F.
    /// </summary>
    private static int RES_0x06_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 191;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-6 clear for E. For example, E = 0x3F is unchanged because bit 6 is already clear.
    /// </summary>
    private static int RES_0x06_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 191;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-6 clear for H. For example, HL = 0x4001 becomes 0x0001.
    /// </summary>
    private static int RES_0x06_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 191;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-6 clear for L. For example, L = 0x41 becomes 0x01.
    /// </summary>
    private static int RES_0x06_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 191;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 6. For example, 0xC1 read from HL becomes 0x81.
    /// </summary>
    private static int RES_0x06_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data &= 191;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Passes 7 like the other HL handlers.
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-6 clear on the accumulator. For example, A = 0xFF becomes 0xBF.
    /// </summary>
    private static int RES_0x06_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 191;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-7 group: mask 127 (0x7F), which clears the top bit. For example, B = 0x80 becomes 0x00,
    /// and B = 0xFE becomes 0x7E.
    /// </summary>
    private static int RES_0x07_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B &= 127;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-7 clear for C. Any value below 0x80 is left unchanged.
    /// </summary>
    private static int RES_0x07_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 127;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-7 clear for D. For example, D = 0x9C becomes 0x1C.
    /// </summary>
    private static int RES_0x07_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 127;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-7 clear for E. For example, E = 0xFF becomes 0x7F.
    /// </summary>
    private static int RES_0x07_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 127;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-7 clear for H. For example, HL = 0x8000 becomes 0x0000.
    /// </summary>
    private static int RES_0x07_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 127;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-7 clear for L. For example, L = 0x81 becomes 0x01.
    /// </summary>
    private static int RES_0x07_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 127;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 7. For example, 0x9A read from HL becomes 0x1A.
    /// </summary>
    private static int RES_0x07_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The result always fits below 0x80 after this mask.
        emulator.data &= 127;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-7 clear on the accumulator. For example, A = 0xC3 becomes 0x43.
    /// </summary>
    private static int RES_0x07_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 127;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// SET handlers use OR with a single-bit value, so only the named bit is forced to one and the
    /// rest are kept. Here bit 0 uses 1. For example, B = 0x10 becomes 0x11, and B = 0x11 is
    /// unchanged.
    /// </summary>
    private static int SET_0x00_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR can never clear a bit, so repeating the instruction gives the same result as running
        // it once.
        emulator.B |= 1;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-0 set for C. For example, C = 0xFE becomes 0xFF.
    /// </summary>
    private static int SET_0x00_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 1;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-0 set for D. For example, D = 0x00 becomes 0x01.
    /// </summary>
    private static int SET_0x00_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 1;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-0 set for E. For example, E = 0x42 becomes 0x43.
    /// </summary>
    private static int SET_0x00_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 1;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-0 set for H. For example, HL = 0x0000 becomes 0x0100.
    /// </summary>
    private static int SET_0x00_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 1;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-0 set for L. For example, HL = 0x0000 becomes 0x0001.
    /// </summary>
    private static int SET_0x00_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 1;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form of the bit-0 set, with the same read-then-write order as the RES memory forms.
    /// For example, 0x00 read from HL is written back as 0x01.
    /// </summary>
    private static int SET_0x00_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The OR works on whatever emulator.data holds once the read callback has returned.
        emulator.data |= 1;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-0 set on the accumulator. For example, A = 0x80 becomes 0x81.
    /// </summary>
    private static int SET_0x00_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 1;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-1 group: OR with 2. For example, B = 0x00 becomes 0x02.
    /// </summary>
    private static int SET_0x01_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B |= 2;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-1 set for C. For example, C = 0x01 becomes 0x03.
    /// </summary>
    private static int SET_0x01_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 2;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-1 set for D. For example, D = 0x02 is unchanged.
    /// </summary>
    private static int SET_0x01_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 2;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-1 set for E. For example, E = 0xFD becomes 0xFF.
    /// </summary>
    private static int SET_0x01_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 2;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-1 set for H. For example, HL = 0x0000 becomes 0x0200.
    /// </summary>
    private static int SET_0x01_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 2;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-1 set for L. For example, L = 0x10 becomes 0x12.
    /// </summary>
    private static int SET_0x01_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 2;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 1. For example, 0xF0 read from HL becomes 0xF2.
    /// </summary>
    private static int SET_0x01_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 2;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // Passes 7 as the other HL forms do.
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-1 set on the accumulator. For example, A = 0x05 becomes 0x07.
    /// </summary>
    private static int SET_0x01_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 2;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-2 group: OR with 4. For example, B = 0x03 becomes 0x07.
    /// </summary>
    private static int SET_0x02_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B |= 4;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-2 set for C. For example, C = 0xFB becomes 0xFF.
    /// </summary>
    private static int SET_0x02_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 4;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-2 set for D. For example, D = 0x04 is unchanged.
    /// </summary>
    private static int SET_0x02_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 4;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-2 set for E. For example, E = 0x10 becomes 0x14.
    /// </summary>
    private static int SET_0x02_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 4;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-2 set for H. For example, HL = 0x0000 becomes 0x0400.
    /// </summary>
    private static int SET_0x02_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 4;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-2 set for L. For example, L = 0x00 becomes 0x04.
    /// </summary>
    private static int SET_0x02_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 4;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 2. For example, 0x3B read from HL becomes 0x3F.
    /// </summary>
    private static int SET_0x02_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 4;
        // The write sends the changed byte back to the address latched from HL, not to HL as it
        // stands now.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-2 set on the accumulator. For example, A = 0x80 becomes 0x84.
    /// </summary>
    private static int SET_0x02_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 4;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 group: OR with 8. For example, B = 0x07 becomes 0x0F.
    /// </summary>
    private static int SET_0x03_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B |= 8;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 set for C. For example, C = 0xF0 becomes 0xF8.
    /// </summary>
    private static int SET_0x03_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 8;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 set for D. For example, D = 0x08 is unchanged.
    /// </summary>
    private static int SET_0x03_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 8;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 set for E. For example, E = 0x07 becomes 0x0F.
    /// </summary>
    private static int SET_0x03_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 8;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 set for H. For example, HL = 0x0000 becomes 0x0800.
    /// </summary>
    private static int SET_0x03_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 8;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-3 set for L. For example, L = 0x01 becomes 0x09.
    /// </summary>
    private static int SET_0x03_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 8;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 3. For example, 0x00 read from HL becomes 0x08.
    /// </summary>
    private static int SET_0x03_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 8;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-3 set on the accumulator. For example, A = 0x30 becomes 0x38.
    /// </summary>
    private static int SET_0x03_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 8;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 group: OR with 16 (0x10). For example, B = 0x0F becomes 0x1F.
    /// </summary>
    private static int SET_0x04_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B |= 16;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 set for C. For example, C = 0x00 becomes 0x10.
    /// </summary>
    private static int SET_0x04_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 16;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 set for D. For example, D = 0xEF becomes 0xFF.
    /// </summary>
    private static int SET_0x04_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 16;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 set for E. For example, E = 0x10 is unchanged.
    /// </summary>
    private static int SET_0x04_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 16;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 set for H. For example, HL = 0x0000 becomes 0x1000.
    /// </summary>
    private static int SET_0x04_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 16;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-4 set for L. For example, L = 0x20 becomes 0x30.
    /// </summary>
    private static int SET_0x04_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 16;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 4. For example, 0xEF read from HL becomes 0xFF.
    /// </summary>
    private static int SET_0x04_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 16;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-4 set on the accumulator. For example, A = 0x01 becomes 0x11.
    /// </summary>
    private static int SET_0x04_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 16;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 group: OR with 32 (0x20). For example, B = 0x00 becomes 0x20.
    /// </summary>
    private static int SET_0x05_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B |= 32;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 set for C. For example, C = 0x41 becomes 0x61.
    /// </summary>
    private static int SET_0x05_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 32;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 set for D. For example, D = 0xDF becomes 0xFF.
    /// </summary>
    private static int SET_0x05_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 32;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 set for E. For example, E = 0x20 is unchanged.
    /// </summary>
    private static int SET_0x05_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 32;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 set for H. For example, HL = 0x0000 becomes 0x2000.
    /// </summary>
    private static int SET_0x05_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 32;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Bit-5 set for L. For example, L = 0x0F becomes 0x2F.
    /// </summary>
    private static int SET_0x05_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 32;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Memory form for bit 5. For example, 0x41 read from HL becomes 0x61 and is written back to
    /// the same address.
    /// </summary>
    private static int SET_0x05_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.data |= 32;
        // As in every HL handler here, the write comes after the OR and uses the latched address.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Bit-5 set on the accumulator. For example, A = 0x20 is unchanged and A = 0x40 becomes 0x60.
    /// </summary>
    private static int SET_0x05_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 32;
        return emulator.CompleteInstruction(false, 0);
    }
}
