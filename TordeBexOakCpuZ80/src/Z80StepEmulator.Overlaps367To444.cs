/*
 * Static step handlers, each applying one opcode's effect directly to the emulator's register
 * fields. Every handler first points opcodeStepTable back at OpcodeStepTableNoPrefix, so the next
 * byte is decoded through the unprefixed table. They cover decimal adjust of A, increment and
 * decrement of A and IXL, complement of A, setting and inverting carry, copies among B, C, D, E,
 * IXH, IXL and A, halting, and 8-bit add, add-with-carry, subtract and subtract-with-carry into A.
 * Handlers that compute flags build a fresh F from masks in the Z80 layout and copy it into Q.
 * Copies and the halt handler set Q to 0.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Emulates a Z80 CPU one Op code at a time.
/// </summary>
public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Adjusts A after a BCD add or subtract, choosing the correction from the old F and from A
    /// itself, then rebuilding all of F. Example: A=0x9A with F=0 has low nibble 0xA, so the
    /// correction is 0x06, and A above 0x99 adds 0x60 and sets carry. A becomes 0x9A+0x66=0x100,
    /// which wraps to 0x00, and F ends as 0x55: half-carry, parity, zero and carry.
    /// </summary>
    private static void Overlap367(Z80StepEmulator emulator)
    {
        // Every handler here resets the step table first, so the following opcode byte is looked
        // up in the unprefixed table.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The low nibble of A is taken before correction. It decides both the 0x06 correction and,
        // further down, the half-carry.
        int apparentHalfCarry = emulator.A & 0x0F;
        int correction = 0;
        // Bit 0x10 of F (half-carry), or a low nibble from 10 to 15, means the low BCD digit needs
        // 6 added or removed.
        if ((emulator.F & 0x10) == 0x10 || apparentHalfCarry > 0x09) correction += 0x06;
        int carry = 0;
        // The high-digit test uses the whole of A against 0x99, not a nibble. Carry is held as
        // 0xFF so that masking it later takes out a single bit.
        if ((emulator.F & 0x01) == 0x01 || emulator.A > 0x99)
        {
            correction += 0x60;
            carry = 0xFF;
        }

        // Bit 0x02 of F records whether the previous operation subtracted. A is a byte, so the
        // arithmetic wraps modulo 256: 0x9A+0x66 gives 0x00.
        if ((emulator.F & 0x02) == 0x02) emulator.A -= (byte)correction;
        else emulator.A += (byte)correction;

        int flags = 0;
        if ((emulator.F & 0x02) == 0x02) // Subtraction
        {
            // After a subtract, half-carry stays set only when it was already set and the original
            // low nibble is below 6.
            if ((emulator.F & 0x10) == 0x10 && apparentHalfCarry < 6)
                flags |= 0xFF;
        }
        else
        {
            // After an add, half-carry is set when the original low digit was 10 or more.
            if (apparentHalfCarry >= 0x0A)
                flags |= 0xFF;
        }
                    
        // At this point flags is either 0 or 0xFF. Masking with 0x10 keeps only the half-carry
        // bit.
        flags &= 0x10;
        // Bits 0x80, 0x20 and 0x08 are copied straight from the corrected A.
        flags |= emulator.A & 0xA8;
        flags |= carry & 0x01;
        // The subtract bit passes through from the old F unchanged.
        flags |= emulator.F & 0x02;
        // Parity bit 0x04 is set when A has an even number of 1 bits. A popcount of 0 gives ~0 & 1
        // = 1, while a popcount of 3 gives 0.
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        // BitCast of a bool yields 1 for true and 0 for false, so shifting by 6 sets bit 0x40 only
        // when A is zero.
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
                
        emulator.F = (byte)flags;
        // Q receives the final F in every handler that writes flags. The register copies and the
        // halt handler set Q to 0 instead.
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Increments IXL and rebuilds F, copying carry from the old F. Example: 0x7F becomes 0x80,
    /// which sets bits 0x80, 0x10 and 0x04 alongside the old carry.
    /// </summary>
    private static void Overlap368(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The prefix increment already stores the new value, and the outer assignment writes that
        // same value again. IXL therefore rises by exactly one, and 0xFF wraps to 0x00.
        emulator.IXL = (++emulator.IXL);
        int flags = emulator.IXL & 0x28;
        flags |= emulator.F & 0x01;
        // Overflow, bit 0x04, can only come from 0x7F becoming 0x80, so it is tested on the result
        // alone.
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXL == 0x80)) << 2;
        // A zero low nibble after an increment means a carry out of bit 3, which sets half-carry.
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXL & 0x0F) == 0x00) << 4;
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXL == 0x00)) << 6;
        flags |= emulator.IXL & 0x80;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Decrements IXL with the subtract bit forced on and carry kept. The change from 0x80 to 0x7F
    /// is the only overflow, and a low nibble of 0x0F afterwards marks a borrow into bit 3.
    /// Example: 0x00 becomes 0xFF, giving F = 0xBA plus the old carry.
    /// </summary>
    private static void Overlap369(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXL = (--emulator.IXL);
        int flags = 0x02;
        flags |= emulator.IXL & 0x28;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXL == 0x7F)) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXL & 0x0F) == 0x0F) << 4;
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXL == 0x00)) << 6;
        flags |= emulator.IXL & 0x80;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Inverts every bit of A. The 0x12 seed sets half-carry and subtract, bits 0x20 and 0x08
    /// follow the new A, and the 0xC5 mask keeps sign, zero, parity and carry from the old F.
    /// Example: A=0x0F becomes 0xF0, so 0x20 is set and 0x08 is clear.
    /// </summary>
    private static void Overlap370(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = (byte)~emulator.A;
        int flags = 0x12;
        flags |= emulator.A & 0x28;
        flags |= emulator.F & 0xC5;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Sets carry to 1 and clears half-carry and subtract by leaving them out. Sign, zero and
    /// parity survive through the 0xC4 mask.
    /// </summary>
    private static void Overlap371(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Bits 0x20 and 0x08 come from F and A ORed together, so a bit set in either one ends up
        // set.
        int t = emulator.F | emulator.A;
        int flags = 1;
        flags |= t & 0x28;
        flags |= emulator.F & 0xC4;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Applies the IXL increment rules to A: carry is kept, overflow occurs only for 0x7F to 0x80,
    /// and half-carry is set when the low nibble rolls over to 0. Example: 0xFF becomes 0x00,
    /// giving F = 0x50 plus the old carry.
    /// </summary>
    private static void Overlap372(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = (++emulator.A);
        int flags = emulator.A & 0x28;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A == 0x80)) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A & 0x0F) == 0x00) << 4;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A == 0x00)) << 6;
        flags |= emulator.A & 0x80;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Applies the IXL decrement rules to A. Example: 0x01 becomes 0x00, setting zero and subtract
    /// but not half-carry, because the low nibble is 0 rather than 0x0F.
    /// </summary>
    private static void Overlap373(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = (--emulator.A);
        int flags = 0x02;
        flags |= emulator.A & 0x28;
        flags |= emulator.F & 0x01;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A == 0x7F)) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A & 0x0F) == 0x0F) << 4;
        flags |= Unsafe.BitCast<bool, byte>((emulator.A == 0x00)) << 6;
        flags |= emulator.A & 0x80;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Inverts carry, moves the old carry into half-carry and clears subtract, keeping sign, zero
    /// and parity. Example: F=0x01 gives carry 0 and half-carry 0x10.
    /// </summary>
    private static void Overlap374(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // As in the set-carry handler, bits 0x20 and 0x08 are taken from F ORed with A.
        int t = (emulator.F | emulator.A) & 0x28;
        int flags = t;
        flags |= emulator.F & 0xC4;
        // The bool cast yields 1 only when the old carry was clear, so this line alone produces
        // the inverted carry.
        flags |= Unsafe.BitCast<bool, byte>((emulator.F & 0x01) == 0);
        // The old carry bit, shifted left four places, lands on bit 0x10.
        flags |= (emulator.F & 0x01) << 4;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Copies C into B. This copy and every copy that follows leave F as it is and set Q to 0.
    /// </summary>
    private static void Overlap375(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap376(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap377(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.E;
        emulator.Q = 0;
    }

    /// <summary>
    /// Copies IXH into B as a plain 8-bit value, with no memory access or offset.
    /// </summary>
    private static void Overlap378(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.IXH;
        emulator.Q = 0;
    }

    private static void Overlap379(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.IXL;
        emulator.Q = 0;
    }

    private static void Overlap380(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.A;
        emulator.Q = 0;
    }

    private static void Overlap381(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap382(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap383(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.E;
        emulator.Q = 0;
    }

    private static void Overlap384(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.IXH;
        emulator.Q = 0;
    }

    private static void Overlap385(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.IXL;
        emulator.Q = 0;
    }

    private static void Overlap386(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.A;
        emulator.Q = 0;
    }

    private static void Overlap387(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap388(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap389(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.E;
        emulator.Q = 0;
    }

    private static void Overlap390(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.IXH;
        emulator.Q = 0;
    }

    private static void Overlap391(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.IXL;
        emulator.Q = 0;
    }

    private static void Overlap392(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.A;
        emulator.Q = 0;
    }

    private static void Overlap393(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap394(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap395(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap396(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.IXH;
        emulator.Q = 0;
    }

    private static void Overlap397(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.IXL;
        emulator.Q = 0;
    }

    private static void Overlap398(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.A;
        emulator.Q = 0;
    }

    private static void Overlap399(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXH = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap400(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXH = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap401(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXH = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap402(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXH = emulator.E;
        emulator.Q = 0;
    }

    /// <summary>
    /// Copies IXL into IXH, so both halves of the pair end up equal to the old IXL.
    /// </summary>
    private static void Overlap403(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXH = emulator.IXL;
        emulator.Q = 0;
    }

    private static void Overlap404(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXH = emulator.A;
        emulator.Q = 0;
    }

    private static void Overlap405(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXL = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap406(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXL = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap407(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXL = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap408(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXL = emulator.E;
        emulator.Q = 0;
    }

    /// <summary>
    /// Copies IXH into IXL, so both halves end up equal to the old IXH.
    /// </summary>
    private static void Overlap409(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXL = emulator.IXH;
        emulator.Q = 0;
    }

    private static void Overlap410(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IXL = emulator.A;
        emulator.Q = 0;
    }

    /// <summary>
    /// Sets halted and nothing else. No register or flag changes, and Q is cleared as in the copy
    /// handlers.
    /// </summary>
    private static void Overlap411(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.halted = true;
        emulator.Q = 0;
    }

    /// <summary>
    /// Copies into A leave F alone, so flags set by an earlier arithmetic handler stay readable
    /// after them.
    /// </summary>
    private static void Overlap412(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap413(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap414(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap415(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.E;
        emulator.Q = 0;
    }

    private static void Overlap416(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.IXH;
        emulator.Q = 0;
    }

    private static void Overlap417(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.IXL;
        emulator.Q = 0;
    }

    /// <summary>
    /// Adds B to A and rebuilds all of F from the 9-bit sum. Example: 0x7F+0x01=0x80 gives F=0x94
    /// (sign, half-carry and overflow).
    /// </summary>
    private static void Overlap418(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.B;
        // u is an int, so a sum of up to 0xFF+0xFF=0x1FE keeps its ninth bit for carry while A
        // gets only the low byte.
        int u = t + v;
        emulator.A = (byte)u;
        // Bits 0x80, 0x20 and 0x08 come from the result. Zero is computed separately because u can
        // be 0x100 while A is 0.
        int flags = u & 0xA8;
        // Shift binds tighter than &, so this is (u >> 8) & 1, the carry out of bit 7.
        flags |= u >> 8 & 0x01;
        // Overflow means both operands share a sign bit that the result lacks. The surviving 0x80
        // shifted right by 5 becomes 0x04.
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        // XORing both operands with the sum recovers the carry into bit 4, which becomes
        // half-carry.
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same add and flag rules as the B version, with C as the second operand.
    /// </summary>
    private static void Overlap419(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.C;
        int u = t + v;
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap420(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.D;
        int u = t + v;
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap421(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.E;
        int u = t + v;
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same add rules with IXH as the second operand, read as a plain byte.
    /// </summary>
    private static void Overlap422(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXH;
        int u = t + v;
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap423(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXL;
        int u = t + v;
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Both operands read A before it is overwritten, so this doubles A. Example: A=0x80 gives
    /// u=0x100, A=0 and F=0x45 (zero, overflow, carry).
    /// </summary>
    private static void Overlap424(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.A;
        int u = t + v;
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds B plus the old carry to A. The flag rules match the plain add.
    /// </summary>
    private static void Overlap425(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.B;
        // The carry bit of F adds 0 or 1. The largest sum is 0xFF+0xFF+1=0x1FF, which still fits
        // the ninth-bit carry test. Example: A=0xFF, B=0 with carry set gives u=0x100, A=0 and
        // F=0x51.
        int u = t + v + (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap426(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.C;
        int u = t + v + (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap427(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.D;
        int u = t + v + (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap428(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.E;
        int u = t + v + (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap429(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXH;
        int u = t + v + (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap430(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXL;
        int u = t + v + (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Doubles A and adds the old carry, reading both operands before A is written.
    /// </summary>
    private static void Overlap431(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.A;
        int u = t + v + (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((u ^ t) & (u ^ v) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts B from A with the subtract bit forced on. Example: 0x00-0x01 gives u=-1, A=0xFF
    /// and F=0xBB.
    /// </summary>
    private static void Overlap432(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.B;
        // u can go negative. Casting to byte keeps the two's-complement low byte, so -1 stores
        // 0xFF.
        int u = t - v;
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        // Right shift of a negative int is arithmetic, so bit 0 of u >> 8 is 1 exactly when a
        // borrow occurred.
        flags |= u >> 8 & 0x01;
        // Overflow on subtraction means the operands differ in sign and the result's sign differs
        // from the old A.
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        // The XOR trick works for subtraction too: bit 4 reports a borrow out of the low nibble.
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap433(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.C;
        int u = t - v;
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap434(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.D;
        int u = t - v;
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap435(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.E;
        int u = t - v;
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap436(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXH;
        int u = t - v;
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap437(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXL;
        int u = t - v;
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts A from itself, so u is always 0, A becomes 0 and F is always 0x42 (zero and
    /// subtract).
    /// </summary>
    private static void Overlap438(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.A;
        int u = t - v;
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts B and the old carry from A. Example: A=0x00, B=0xFF with carry set gives u=-256,
    /// A=0 and F=0x53 (zero, half-carry, subtract, carry).
    /// </summary>
    private static void Overlap439(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.B;
        // The lowest possible u is 0-0xFF-1=-256. Shifting it right by 8 gives -1, so carry still
        // reads 1.
        int u = t - v - (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same subtract-with-carry rules with C as the operand.
    /// </summary>
    private static void Overlap440(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.C;
        int u = t - v - (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap441(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.D;
        int u = t - v - (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap442(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.E;
        int u = t - v - (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same subtract-with-carry rules with IXH, read as a plain byte.
    /// </summary>
    private static void Overlap443(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXH;
        int u = t - v - (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same subtract-with-carry rules with IXL as the operand.
    /// </summary>
    private static void Overlap444(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte v = emulator.IXL;
        int u = t - v - (emulator.F & 0x01);
        emulator.A = (byte)u;
        int flags = 0x02;
        flags |= u & 0xA8;
        flags |= u >> 8 & 0x01;
        flags |= ((t ^ v) & (u ^ t) & 0x80) >> 5;
        flags |= (t ^ v ^ u) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }
}
