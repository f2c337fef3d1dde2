/*
 * Implements a run of Z80 opcode handlers: the unprefixed opcodes from RET C through RST 38h, plus
 * the first CB-prefixed register rotates. Each is a static generic method that takes the emulator
 * and a bus handler passed by ref; THandler may be a ref struct, so the calls reach the caller's
 * own handler instance. Every memory or I/O access uses the same handshake: put the target in
 * emulator.address (and any byte to write in emulator.data), call handler.OnActionRequired, and
 * for reads take the result back out of emulator.data. The stack and jump handlers keep new PC and
 * SP values in locals and write them back after their bus calls. Every handler except EI ends by
 * returning CompleteInstruction with a flag marker and a count for the path taken. Flag bits
 * follow the Z80 layout: carry 0x01, N 0x02, P/V 0x04, half-carry 0x10, zero 0x40, sign 0x80, and
 * 0x28 for the two copied result bits.
 */
using System.Buffers.Binary;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Returns only when carry (bit 0 of F) is set. The not-taken path makes no bus access and
    /// reports 1, while the taken path reports 7. The second argument to CompleteInstruction lines
    /// up with the Z80's documented T-states less the four-cycle opcode fetch; here that is 5 and
    /// 11.
    /// </summary>
    private static int RET_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        if ((emulator.F & 1) == 0)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        // Pops little-endian: the low byte comes from SP and the high byte from SP+1. sp is a
        // ushort, so SP=0xFFFF wraps the second read to 0x0000.
        emulator.address = emulator.SP;

        var sp = (ushort)(emulator.SP + 1);
        // The handler is expected to leave the fetched byte in emulator.data, which is read back
        // on the following line.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;

        emulator.address = sp;
        sp += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;
        // PC and SP are written back only after both reads. WZ receives the popped address, as in
        // the other RET variants.
        emulator.PC = (ushort)((jumpH << 8) | jumpL);
        emulator.SP = sp;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Swaps BC, DE and HL with their shadow copies while AF is left alone, so running EXX twice
    /// restores the original registers.
    /// </summary>
    private static int EXX<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var temp = emulator.Shadow_BC;
        emulator.Shadow_BC = emulator.BC;
        emulator.BC = temp;

        temp = emulator.Shadow_DE;
        emulator.Shadow_DE = emulator.DE;
        emulator.DE = temp;

        temp = emulator.Shadow_HL;
        emulator.Shadow_HL = emulator.HL;
        emulator.HL = temp;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Both operand bytes are fetched whatever the carry flag says, so PC always moves past the
    /// operand. Only when carry is set is that fall-through address replaced by the target, and WZ
    /// receives the operand either way.
    /// </summary>
    private static int JP_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        // Example: PC=0x1000 with operand bytes 0x34, 0x12 gives PC=0x1234 when carry is set and
        // PC=0x1002 when it is clear.
        if ((emulator.F & 1) == 0x01)
        {
            pc = (ushort)((jumpH << 8) | jumpL);
        }

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Reads the port byte n from the instruction stream. It then issues an I/O read whose 16-bit
    /// address has the old A in the upper byte and n in the lower, and loads the returned byte into
    /// A; F is not touched.
    /// </summary>
    private static int IN_A_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var n = emulator.data;
        var a = emulator.A;

        emulator.address = (ushort)((a << 8) | n);
        // data is preset to A before the IORead, and A is then overwritten with whatever the
        // handler leaves in data.
        emulator.data = emulator.A;

        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);

        emulator.A = emulator.data;

        // WZ is one past the port address built from the old A. A=0x12, n=0x34 gives WZ=0x1235;
        // A=0xFF, n=0xFF gives 0x10000, which truncates to 0x0000.
        emulator.WZ = (ushort)(((a << 8) | n) + 1);

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Reads the target address, then calls it only if carry is set. The not-taken branch still
    /// advances PC past the operand and loads WZ with it, reporting 6 instead of 13.
    /// </summary>
    private static int CALL_C_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 1) == 0)
        {
            emulator.PC = pc;
            emulator.W = jumpH;
            emulator.Z = jumpL;
            return emulator.CompleteInstruction(false, 6);
        }

        // Pushes the return address, the PC just after the operand, with the high byte at SP-1 and
        // the low byte at SP-2; SP changes only after both writes. Example: SP=0xFFF0 and return
        // address 0x1003 write 0x10 to 0xFFEF and 0x03 to 0xFFEE, leaving SP=0xFFEE.
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;

        // pc is reused for the jump target only after its low byte has been copied into data, so
        // the following write still stores the return address.
        pc = (ushort)((jumpH << 8) | jumpL);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;
        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// Subtracts the immediate byte and the carry flag from A, then rebuilds every flag from the
    /// int-wide difference.
    /// </summary>
    private static int SBC_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var a = emulator.A;
        var n = emulator.data;
        // result is an int and goes negative on a borrow, which the flag arithmetic below relies
        // on.
        var result = a - n - (emulator.F & 1);

        emulator.A = (byte)result;
        // N (0x02) is set for every subtraction, while sign and bits 5 and 3 come straight from
        // the low byte of result.
        var flags = 2;
        flags |= result & 0xA8;
        // On a borrow result is negative, so the arithmetic shift fills bit 8 with ones. Example:
        // A=0x10, n=0x20, carry 0 gives result -16, which sets carry.
        flags |= (result >> 8) & 0x01;
        // Overflow is set when the operands differ in sign and the result's sign differs from A.
        // Example: A=0x80, n=0x01 gives 0x7F, and (0x81 & 0xFF & 0x80) >> 5 = 0x04 sets P/V.
        flags |= (((a ^ n) & (result ^ a) & 128) >> 5);
        // Half-carry is bit 4 of a^n^result, which is the borrow out of the low nibble.
        flags |= (a ^ n ^ result) & 0x10;
        // Zero is tested on the truncated A rather than the int result. So A=0, n=0xFF, carry 1
        // gives -256 and still sets zero.
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        // true is passed by each handler here that computes F from an arithmetic, logic or rotate
        // result.
        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Pushes PC as it stands on entry, high byte first, then jumps to 0x0018 with WZ set to the
    /// same vector.
    /// </summary>
    private static int RST_0x18<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;

        // PC is overwritten before the second write. The pushed value is unaffected because PCL
        // was already copied into data.
        emulator.PC = 0x18;
        emulator.WZ = 0x18;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Returns only when P/V (0x04) is clear; otherwise it uses the same pop sequence and counts as
    /// RET C.
    /// </summary>
    private static int RET_PO<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        if ((emulator.F & 4) == 4)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;

        var sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;

        emulator.address = sp;
        sp += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;
        emulator.PC = (ushort)((jumpH << 8) | jumpL);
        emulator.SP = sp;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Pops a word into HL, with L from SP and H from SP+1, then advances SP by two. WZ is not
    /// touched, unlike in the RET handlers.
    /// </summary>
    private static int POP_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.SP;

        var sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var dataLow = emulator.data;

        emulator.address = sp;
        sp += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var dataHigh = emulator.data;
        emulator.SP = sp;

        emulator.HL = (ushort)((dataHigh << 8) | dataLow);

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Jumps when P/V is clear. The operand is consumed and loaded into WZ even when the jump is
    /// not taken.
    /// </summary>
    private static int JP_PO<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 4) == 0)
        {
            pc = (ushort)((jumpH << 8) | jumpL);
        }

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Swaps HL with the word on top of the stack without moving SP. The old word is read first
    /// (low at SP, high at SP+1), then H is written to SP+1 and L to SP. HL is replaced only after
    /// that, so the writes store the old HL.
    /// </summary>
    private static int EX_SP_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.SP;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var l = emulator.data;

        emulator.address = (ushort)(emulator.SP + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var h = emulator.data;

        // address still holds SP+1 from the second read, so H goes back into the high-byte slot.
        emulator.data = emulator.H;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.address = emulator.SP;
        emulator.data = emulator.L;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // WZ ends up equal to the new HL.
        emulator.HL = (ushort)((h << 8) | l);
        emulator.W = h;
        emulator.Z = l;

        return emulator.CompleteInstruction(false, 15);
    }

    /// <summary>
    /// Calls only when P/V is clear. Otherwise it finishes like a call that is not taken, with PC
    /// past the operand and WZ set.
    /// </summary>
    private static int CALL_PO_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 4) == 4)
        {
            emulator.PC = pc;
            emulator.W = jumpH;
            emulator.Z = jumpL;
            return emulator.CompleteInstruction(false, 6);
        }

        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;

        pc = (ushort)((jumpH << 8) | jumpL);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;
        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// Writes H to SP-1 and then L to SP-2, leaving L at the lower address where POP HL reads it
    /// first. SP=0x0001 wraps the second write to 0xFFFF.
    /// </summary>
    private static int PUSH_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.H;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.L;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// ANDs A with the immediate byte. Half-carry is always set and N and carry always cleared;
    /// sign and bits 5 and 3 come from A, P/V means even parity, and zero is set from A.
    /// </summary>
    private static int AND_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A &= emulator.data;

        var result = 16;
        result |= emulator.A & 0xA8;
        // PopCount is inverted so its low bit is 1 for an even count. A=0x03 has two set bits, ~2
        // ends in 1, and P/V (0x04) is set; A=0x07 has three and leaves it clear.
        result |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Same push-and-vector sequence as RST 0x18, with vector 0x0020.
    /// </summary>
    private static int RST_0x20<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;

        emulator.PC = 0x20;
        emulator.WZ = 0x20;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Returns only when P/V is set, the mirror of RET PO.
    /// </summary>
    private static int RET_PE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        if ((emulator.F & 4) == 0)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;

        var sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;

        emulator.address = sp;
        sp += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;
        emulator.PC = (ushort)((jumpH << 8) | jumpL);
        emulator.SP = sp;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Loads PC from HL with no bus access. WZ is left unchanged, unlike in the JP nn handlers.
    /// </summary>
    private static int JP_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.PC = emulator.HL;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Jumps when P/V is set; otherwise PC just moves past the two operand bytes.
    /// </summary>
    private static int JP_PE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 4) == 4)
        {
            pc = (ushort)((jumpH << 8) | jumpL);
        }

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Swaps DE and HL with each other; the shadow registers are not involved.
    /// </summary>
    private static int EX_DE_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var temp = emulator.DE;
        emulator.DE = emulator.HL;
        emulator.HL = temp;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Calls when P/V is set, using the same push order and counts as the other conditional calls.
    /// </summary>
    private static int CALL_PE_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 4) == 0)
        {
            emulator.PC = pc;
            emulator.W = jumpH;
            emulator.Z = jumpL;
            return emulator.CompleteInstruction(false, 6);
        }

        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;

        pc = (ushort)((jumpH << 8) | jumpL);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;
        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// Uses the same flag recipe as AND n except that half-carry is not set, so H, N and carry all
    /// end up clear.
    /// </summary>
    private static int XOR_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A ^= emulator.data;

        // F is built from A after the XOR. Example: A=0x5A with n=0x5A gives A=0, which sets zero
        // and P/V (zero set bits is even).
        var result = emulator.A & 0xA8;
        result |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Same push-and-vector sequence as RST 0x18, with vector 0x0028.
    /// </summary>
    private static int RST_0x28<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;

        emulator.PC = 0x28;
        emulator.WZ = 0x28;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Returns when sign (0x80) is clear.
    /// </summary>
    private static int RET_P<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        if ((emulator.F & 0x80) == 0x80)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;

        var sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;

        emulator.address = sp;
        sp += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;
        emulator.PC = (ushort)((jumpH << 8) | jumpL);
        emulator.SP = sp;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Pops F from SP and A from SP+1, the reverse of PUSH AF. F takes the raw stack byte, so all
    /// eight flag bits come from memory.
    /// </summary>
    private static int POP_AF<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.SP;

        var sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.F = emulator.data;

        emulator.address = sp;
        sp += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;
        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Jumps when sign is clear; the operand still goes into WZ either way.
    /// </summary>
    private static int JP_P<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jmpLow = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jmpHigh = emulator.data;

        if ((emulator.F & 0x80) == 0x00)
        {
            pc = (ushort)((jmpHigh << 8) | jmpLow);
        }

        emulator.PC = pc;
        emulator.W = jmpHigh;
        emulator.Z = jmpLow;

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Clears both interrupt flip-flops. Nothing is read or written on the bus.
    /// </summary>
    private static int DI<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.iff1 = false;
        emulator.iff2 = false;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Calls when sign is clear, using the same two-write push as the other conditional calls.
    /// </summary>
    private static int CALL_P_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 0x80) == 0x80)
        {
            emulator.PC = pc;
            emulator.W = jumpH;
            emulator.Z = jumpL;
            return emulator.CompleteInstruction(false, 6);
        }

        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;

        pc = (ushort)((jumpH << 8) | jumpL);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;
        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// Writes A at SP-1 and F at SP-2, so POP AF reads F back first.
    /// </summary>
    private static int PUSH_AF<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.A;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.F;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Uses the same flag recipe as XOR n: H, N and carry are cleared, and P/V reflects the parity
    /// of the new A.
    /// </summary>
    private static int OR_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A |= emulator.data;

        // Example: A=0x10 with n=0x01 gives A=0x11, which has two set bits, so P/V is set and zero
        // and sign are clear.
        var result = emulator.A & 0xA8;
        result |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Same push-and-vector sequence as RST 0x18, with vector 0x0030.
    /// </summary>
    private static int RST_0x30<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;

        emulator.PC = 0x30;
        emulator.WZ = 0x30;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Returns only when sign is set.
    /// </summary>
    private static int RET_M<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        if ((emulator.F & 0x80) == 0x00)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;

        var sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;

        emulator.address = sp;
        sp += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        emulator.PC = (ushort)((jumpH << 8) | jumpL);
        emulator.SP = sp;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Copies HL into SP with no bus access. The 2 passed matches the Z80's 6 T-states less the
    /// fetch.
    /// </summary>
    private static int LD_SP_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.SP = emulator.HL;

        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Jumps when sign is set.
    /// </summary>
    private static int JP_M<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 0x80) == 0x80)
        {
            pc = (ushort)((jumpH << 8) | jumpL);
        }

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Sets both interrupt flip-flops, clears Q and points address at PC. It then returns 0
    /// directly rather than calling CompleteInstruction.
    /// </summary>
    private static int EI<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.iff1 = true;
        emulator.iff2 = true;
        emulator.Q = 0;
        emulator.address = emulator.PC;

        return 0;
    }

    /// <summary>
    /// Calls when sign is set. The not-taken branch reports 6 and the taken branch 13.
    /// </summary>
    private static int CALL_M_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpL = emulator.data;
        emulator.address = pc;
        pc += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var jumpH = emulator.data;

        if ((emulator.F & 0x80) == 0x00)
        {
            emulator.PC = pc;
            emulator.W = jumpH;
            emulator.Z = jumpL;
            return emulator.CompleteInstruction(false, 6);
        }

        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;

        pc = (ushort)((jumpH << 8) | jumpL);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.PC = pc;
        emulator.W = jumpH;
        emulator.Z = jumpL;
        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// Compares A with the immediate byte by computing A - n for the flags only; A is not written.
    /// </summary>
    private static int CP_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.PC;
        emulator.PC += 1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var a = emulator.A;
        var n = emulator.data;
        var result = a - n;
        var flags = 2;
        // Bits 5 and 3 are taken from the operand n, not from the result as in SBC n.
        flags |= n & 0x28;
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= (((a ^ n) & (result ^ a) & 128) >> 5);
        flags |= (a ^ n ^ result) & 0x10;
        // result is an int in the range -255 to 255, so it is zero exactly when A equals n and
        // needs no truncation.
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Same push-and-vector sequence as RST 0x18, with vector 0x0038.
    /// </summary>
    private static int RST_0x38<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;

        emulator.PC = 0x38;
        emulator.WZ = 0x38;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Rotates B left by one, with the old bit 7 going into both bit 0 and carry, after first
    /// setting opcodeStepTable back to OpcodeStepTableNoPrefix. Example: B=0x81 becomes 0x03 with
    /// carry set; two set bits give P/V set, and H and N are cleared.
    /// </summary>
    private static int RLC_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var previous = emulator.B;

        // The int shift carries bit 7 into bit 8 until the byte cast drops it, and B >> 7 brings
        // it back as bit 0.
        emulator.B = (byte)((emulator.B << 1) | (emulator.B >> 7));

        var result = emulator.B & 0xA8;
        result |= (previous >> 7) & 1;
        result |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same rotate and flag recipe as RLC B, applied to C. Example: C=0x10 becomes 0x20, which
    /// copies bit 5 into F and leaves carry clear.
    /// </summary>
    private static int RLC_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var previous = emulator.C;

        emulator.C = (byte)((emulator.C << 1) | (emulator.C >> 7));

        var result = emulator.C & 0xA8;
        result |= (previous >> 7) & 1;
        result |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same recipe applied to D. Example: D=0xFF stays 0xFF with carry, sign and bits 5 and 3 set,
    /// and P/V set because eight bits is an even count.
    /// </summary>
    private static int RLC_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var previous = emulator.D;

        emulator.D = (byte)((emulator.D << 1) | (emulator.D >> 7));

        var result = emulator.D & 0xA8;
        result |= (previous >> 7) & 1;
        result |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same recipe applied to E. Example: E=0x00 stays 0, which sets zero and P/V and leaves carry
    /// clear.
    /// </summary>
    private static int RLC_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var previous = emulator.E;

        emulator.E = (byte)((emulator.E << 1) | (emulator.E >> 7));

        var result = emulator.E & 0xA8;
        result |= (previous >> 7) & 1;
        result |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same recipe applied to H. Example: H=0x80 becomes 0x01 with carry set, sign clear, and P/V
    /// clear because one bit is odd.
    /// </summary>
    private static int RLC_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var previous = emulator.H;

        emulator.H = (byte)((emulator.H << 1) | (emulator.H >> 7));

        var result = emulator.H & 0xA8;
        result |= (previous >> 7) & 1;
        result |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same recipe applied to L. Example: L=0x40 becomes 0x80, which sets sign and leaves carry
    /// clear because the old bit 7 was 0.
    /// </summary>
    private static int RLC_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var previous = emulator.L;

        emulator.L = (byte)((emulator.L << 1) | (emulator.L >> 7));

        var result = emulator.L & 0xA8;
        result |= (previous >> 7) & 1;
        result |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        result |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6;

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }
}
