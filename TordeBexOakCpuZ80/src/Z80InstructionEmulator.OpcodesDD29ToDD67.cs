/*
 * Executes a block of DD-prefixed Z80 instructions, one static handler per opcode, each taking the
 * emulator and a bus handler passed by ref through a generic parameter that also admits ref
 * structs. Every handler first points opcodeStepTable back at the unprefixed table, then works on
 * the emulator's registers. Memory traffic goes through handler.OnActionRequired: emulator.address
 * (and emulator.data for writes) is set before the call, and the fetched byte is read from
 * emulator.data after it. Handlers that fetch several operand bytes advance PC in a local and
 * store it only once all bus calls are done. Flags are assembled in an int from the bit layout
 * below and stored into F in one step, and each handler returns CompleteInstruction, whose first
 * argument is true exactly in the handlers that write F.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

// Bit patterns of F:
//  S = Bit(7) = Sign Bit.
//  Z = Bit(6) = Zero Bit.
//  H = Bit(4) = Half Carry Bit.
//  P/V = Bit(2) = Parity/Overflow Bit.
//  N = Bit(1) = Add/Subtract Bit.
//  C = Bit(0) = Carry Bit.
//  X = Bit(5) = (undocumented).
//  Y = Bit(3) = (undocumented).

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Adds IX to itself in int arithmetic, so the carry out of bit 15 survives as bit 16 of w.
    /// Example: IX=0x8800 gives w=0x11000, so IX becomes 0x1000 and C=1. Bit 12 of IX^w^IX is bit
    /// 12 of w, which is 1, so H=1. The high byte 0x10 has bits 5 and 3 clear, so X and Y are 0. N
    /// ends up 0 because no term sets bit 1.
    /// </summary>
    private static int ADD_IX_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Resetting the step table ends the DD prefix, so the opcode after this one is decoded
        // without it.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var IX1 = emulator.IX;
        var IX2 = emulator.IX;

        var w = IX1 + IX2;

        var hc = w >> 8;

        emulator.IX = (ushort)w;
        // WZ takes the value IX had before the add, plus one.
        emulator.WZ = (ushort)(IX1 + 1);

        // Shifting the sum right by 8 puts its bits 13 and 11 at positions 5 and 3, which become X
        // and Y.
        var f = hc & 0b00101000;
        // S, Z and P/V keep their old values; H, N and C are rebuilt below.
        f |= emulator.F & 0b11000100;
        f |= w >> 16 & 1;
        // XOR of both operands with the sum leaves in each bit the carry that came into it, so bit
        // 12 is the carry out of bit 11; shifting right by 8 moves it to H at bit 4.
        f |= ((IX1 ^ w ^ IX2) & 0b0001_0000_0000_0000) >> 8;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Fetches a little-endian address from the two bytes at PC, then loads IX from that address
    /// (low byte) and the next one (high byte). WZ ends as the address plus one and no flags
    /// change.
    /// </summary>
    private static int LD_IX_nn_DD_2A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // PC is advanced in the local pc and stored only at the end, so emulator.PC still points
        // at the first operand byte during all four bus calls.
        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // After each MemoryRead call the byte is taken from emulator.data.
        var l = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var h = emulator.data;
        emulator.address = (ushort)((h << 8) | l);
        // The sum is cast to ushort, so an address of 0xFFFF reads the high byte from 0x0000 and
        // leaves WZ at 0x0000.
        var wz = (ushort)(((h << 8) | l) + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var ixl = emulator.data;
        emulator.address = wz;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var ixh = emulator.data;

        emulator.PC = pc;
        emulator.WZ = wz;
        emulator.IX = (ushort)((ixh << 8) | ixl);

        return emulator.CompleteInstruction(false, 12);
    }

    /// <summary>
    /// A 16-bit decrement that writes no flags, unlike the 8-bit DEC handlers, which is why
    /// CompleteInstruction gets false.
    /// </summary>
    private static int DEC_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IX--;

        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Increments only the low byte of IX; a wrap from 0xFF to 0x00 does not carry into IXH. C is
    /// kept and N cleared. P/V is set only when the result is 0x80, meaning 0x7F overflowed. H is
    /// set when the low nibble wraps to 0, Z when the result is 0, and S, X and Y are copied from
    /// the result. Example: 0x7F becomes 0x80, giving F = 0x94 with the old C added.
    /// </summary>
    private static int INC_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL++;

        var f = emulator.IXL & 0b0010_1000;
        f |= emulator.F & 0b0000_0001;
        // Unsafe.BitCast turns the bool into 0 or 1, which the shift moves to the flag position.
        f |= Unsafe.BitCast<bool, byte>(emulator.IXL == 0b1000_0000) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.IXL & 0b0000_1111) == 0b0000_0000) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.IXL == 0) << 6;
        f |= emulator.IXL & 0b1000_0000;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Decrements only the low byte of IX; N is always set. P/V is set only when 0x80 became 0x7F,
    /// and H is set when the low nibble became 0xF, a borrow from bit 4. Example: 0x10 becomes
    /// 0x0F, so F = 0x02 | 0x08 (bit 3 of the result) | 0x10 = 0x1A, plus the old C.
    /// </summary>
    private static int DEC_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL--;

        var f = 0b0000_0010;
        f |= emulator.IXL & 0b0010_1000;
        f |= emulator.F & 0b0000_0001;
        f |= Unsafe.BitCast<bool, byte>(emulator.IXL == 0b0111_1111) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.IXL & 0b0000_1111) == 0b0000_1111) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.IXL == 0) << 6;
        f |= emulator.IXL & 0b1000_0000;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Loads the byte at PC into IXL. PC is incremented before the bus call, so the fetch location
    /// is the one saved in address, not the new PC.
    /// </summary>
    private static int LD_IXL_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.IXL = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Complements A with the same effect as the unprefixed form, since A is not an index register.
    /// H and N are set, X and Y come from the new A, and S, Z, P/V and C are kept. Example: A=0x0F
    /// becomes 0xF0, whose bit 5 is set, so F gets 0x20 | 0x12 plus the kept bits.
    /// </summary>
    private static int CPL_DD_2F<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A = (byte)~emulator.A;

        var f = 0b00010010;
        f |= emulator.A & 0b0010_1000;
        f |= emulator.F & 0b11000101;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Always fetches the displacement byte. When C is set the jump is not taken: PC moves just
    /// past the displacement, WZ is left alone, and the count passed is 3 instead of 8.
    /// </summary>
    private static int JR_NC_d_DD_30<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        if ((emulator.F & 0b0000_0001) == 1)
        {
            emulator.PC = pc;
            return emulator.CompleteInstruction(false, 3);
        }

        // The displacement is signed and relative to the address after it. Example: a displacement
        // 0xFE at 0x1000 gives pc=0x1001 and a target of 0x0FFF. The ushort cast wraps jumps
        // across the 64K boundary.
        pc = (ushort)(pc + (sbyte)emulator.data);
        emulator.WZ = pc;
        emulator.PC = pc;

        return emulator.CompleteInstruction(false, 8);
    }

    /// <summary>
    /// Loads SP from the two little-endian bytes at PC. Neither WZ nor any flag changes, and PC is
    /// stored after both reads.
    /// </summary>
    private static int LD_SP_nn_DD_31<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var l = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var h = emulator.data;

        emulator.PC = pc;
        emulator.SP = (ushort)((h << 8) | l);

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Reads a little-endian address from PC and writes A to it. Afterwards W holds A and Z holds
    /// the address's low byte plus one.
    /// </summary>
    private static int LD_nn_A_DD_32<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var l = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var h = emulator.data;
        emulator.address = (ushort)((h << 8) | l);
        // data must hold A before the MemoryWrite call, because that field is passed to the
        // handler as the value to store.
        emulator.data = emulator.A;
        // l is a byte copy, so 0xFF becomes 0x00 without carrying into W. Example: address 0x12FF
        // with A=0x34 leaves WZ at 0x3400.
        l++;
        h = emulator.A;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.PC = pc;
        emulator.W = h;
        emulator.Z = l;

        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Increments SP; no flags change and no memory is touched.
    /// </summary>
    private static int INC_SP_DD_33<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.SP++;

        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Read-modify-write at IX plus a signed displacement. The displacement is fetched, the byte at
    /// IX+d is read and incremented, flags are set by the same rule as INC_IXL, and the result is
    /// written back.
    /// </summary>
    private static int INC_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The raw displacement byte is kept in latch as well as being used below.
        emulator.latch = emulator.data;

        // The displacement is sign-extended before the add. Example: IX=0x4000 with d=0x80 (-128)
        // gives WZ=0x3F80.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The increment happens in emulator.data itself, so the flag code below and the write
        // share the new value.
        emulator.data++;

        var f = emulator.data & 0b0010_1000;
        f |= emulator.F & 0b0000_0001;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0b1000_0000) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.data & 0b0000_1111) == 0b0000_0000) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        f |= emulator.data & 0b1000_0000;

        emulator.F = (byte)f;

        // address still holds WZ from the read, so the new byte goes back to the location it came
        // from, and F is already updated before this bus call.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 15);
    }

    /// <summary>
    /// Same read-modify-write sequence as INC_IX_plus_d, but decrements, with flags by the same
    /// rule as DEC_IXL: N set, P/V on 0x80 becoming 0x7F, and H on a borrow from bit 4.
    /// </summary>
    private static int DEC_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.latch = emulator.data;

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.data--;

        // N starts set because every decrement reports a subtraction.
        var f = 0b0000_0010;
        f |= emulator.data & 0b0010_1000;
        f |= emulator.F & 0b0000_0001;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0b0111_1111) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.data & 0b0000_1111) == 0b0000_1111) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        f |= emulator.data & 0b1000_0000;

        emulator.F = (byte)f;

        // The decremented byte is written to the address it was read from, which is still WZ.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 15);
    }

    /// <summary>
    /// Fetches two operand bytes, the displacement and then the value, and writes the value to
    /// IX+d. No flags change.
    /// </summary>
    private static int LD_IX_plus_d_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The displacement must be saved here because the next read overwrites emulator.data with
        // the value to store.
        emulator.latch = emulator.data;

        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The address comes from latch, as data now holds the value byte; that byte is what the
        // following MemoryWrite sends.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // PC is committed only after all three bus calls, two bytes past where it started.
        emulator.PC = pc;

        return emulator.CompleteInstruction(false, 11);
    }

    /// <summary>
    /// Sets C and clears H and N. S, Z and P/V are kept, and X and Y come from F OR A. Example:
    /// F=0x00 and A=0x28 give F=0x29.
    /// </summary>
    private static int SCF_DD_37<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var hc = emulator.F | emulator.A;

        var f = 0b0000_0001;

        // Undocumented behaviour; Y and X are copied from (F OR A).
        f |= hc & 0b0010_1000;
        f |= emulator.F & 0b0000_0100;
        f |= emulator.F & 0b1100_0000;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Mirror of JR_NC_d_DD_30: the jump is taken only when C is set. Otherwise PC skips the
    /// displacement and the count is 3.
    /// </summary>
    private static int JR_C_d_DD_38<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        if ((emulator.F & 0b0000_0001) == 0)
        {
            emulator.PC = pc;
            return emulator.CompleteInstruction(false, 3);
        }

        // Same signed, relative-to-next-byte arithmetic as the NC form; WZ receives the target as
        // well.
        pc = (ushort)(pc + (sbyte)emulator.data);
        emulator.WZ = pc;
        emulator.PC = pc;

        return emulator.CompleteInstruction(false, 8);
    }

    /// <summary>
    /// Same flag scheme as ADD_IX_IX with SP as the second operand. Example: IX=0xFFFF and
    /// SP=0x0001 give w=0x10000, so IX=0x0000 and C=1. IX^w^SP = 0x1FFFE has bit 12 set, so H=1. S,
    /// Z and P/V are kept.
    /// </summary>
    private static int ADD_IX_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var IX = emulator.IX;
        var SP = emulator.SP;

        var w = IX + SP;

        var hc = w >> 8;

        emulator.IX = (ushort)w;
        // WZ takes the pre-add IX plus one, as in ADD_IX_IX.
        emulator.WZ = (ushort)(IX + 1);

        var f = hc & 0b00101000;
        f |= emulator.F & 0b11000100;
        f |= w >> 16 & 1;
        f |= ((IX ^ w ^ SP) & 0b0001_0000_0000_0000) >> 8;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Reads a little-endian address from PC and loads A from it. WZ ends as that address plus one,
    /// wrapping 0xFFFF to 0x0000, and F is untouched.
    /// </summary>
    private static int LD_A_nn_DD_3A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        var pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var l = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var h = emulator.data;
        emulator.address = (ushort)((h << 8) | l);
        var wz = (ushort)(((h << 8) | l) + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;

        emulator.PC = pc;
        emulator.WZ = wz;

        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Decrements SP; no flags change.
    /// </summary>
    private static int DEC_SP_DD_3B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.SP--;

        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Increments A with flags by the same rule as INC_IXL: C kept, P/V only when the result is
    /// 0x80, H when the low nibble wraps to 0. Example: A=0xFF becomes 0x00, so Z=1, H=1 and S=0.
    /// </summary>
    private static int INC_A_DD_3C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A++;

        var f = emulator.A & 0b0010_1000;
        f |= emulator.F & 0b0000_0001;
        f |= Unsafe.BitCast<bool, byte>(emulator.A == 0b1000_0000) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.A & 0b0000_1111) == 0b0000_0000) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        f |= emulator.A & 0b1000_0000;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Decrements A with flags by the same rule as DEC_IXL. Example: A=0x80 becomes 0x7F, so P/V=1
    /// and H=1, and X and Y come from 0x7F.
    /// </summary>
    private static int DEC_A_DD_3D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A--;

        var f = 0b0000_0010;
        f |= emulator.A & 0b0010_1000;
        f |= emulator.F & 0b0000_0001;
        f |= Unsafe.BitCast<bool, byte>(emulator.A == 0b0111_1111) << 2;
        f |= Unsafe.BitCast<bool, byte>((emulator.A & 0b0000_1111) == 0b0000_1111) << 4;
        f |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        f |= emulator.A & 0b1000_0000;

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Loads the byte at PC into A and moves PC past it; no flags change.
    /// </summary>
    private static int LD_A_n_DD_3E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;

        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Inverts C and moves the old C into H. N is cleared, S, Z and P/V are kept, and X and Y come
    /// from F OR A. Example: F=0x01 and A=0x00 give F=0x10.
    /// </summary>
    private static int CCF_DD_3F<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // Undocumented behaviour; Y and X are copied from (F OR A), as for SCF.
        var f = (emulator.F | emulator.A) & 0b00101000;
        f |= emulator.F & 0b1100_0100;
        f |= Unsafe.BitCast<bool, byte>((emulator.F & 0b0000_0001) == 0); // C = NOT C
        f |= (emulator.F & 0b0000_0001) << 4;                             // H = previous C

        emulator.F = (byte)f;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// A register copied onto itself, so only the step table is reset. LD_C_C_DD_49, LD_D_D_DD_52,
    /// LD_E_E_DD_5B and LD_IXH_IXH do the same.
    /// </summary>
    private static int LD_B_B_DD_40<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies between main registers behave as without the prefix, since neither operand is H or L.
    /// No flags change.
    /// </summary>
    private static int LD_B_C_DD_41<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B = emulator.C;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_B_D_DD_42<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B = emulator.D;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_B_E_DD_43<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B = emulator.E;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies the high byte of IX into B; IX itself is unchanged.
    /// </summary>
    private static int LD_B_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B = emulator.IXH;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies the low byte of IX into B.
    /// </summary>
    private static int LD_B_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B = emulator.IXL;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Fetches a signed displacement from PC, sets WZ to IX+d, and reads that byte into B. No flags
    /// change, and this is the one handler shape here with two bus reads and a count of 11.
    /// </summary>
    private static int LD_B_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.B = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }

    private static int LD_B_A_DD_47<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.B = emulator.A;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_B_DD_48<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.C = emulator.B;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_C_DD_49<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_D_DD_4A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.C = emulator.D;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_E_DD_4B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.C = emulator.E;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.C = emulator.IXH;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_C_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.C = emulator.IXL;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Same displacement fetch and WZ update as LD_B_IX_plus_d, with C as the destination.
    /// </summary>
    private static int LD_C_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.C = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }

    private static int LD_C_A_DD_4F<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.C = emulator.A;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_B_DD_50<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.D = emulator.B;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_C_DD_51<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.D = emulator.C;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_D_DD_52<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_E_DD_53<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.D = emulator.E;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.D = emulator.IXH;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_D_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.D = emulator.IXL;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Same displacement fetch and WZ update as LD_B_IX_plus_d, with D as the destination.
    /// </summary>
    private static int LD_D_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.D = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }

    private static int LD_D_A_DD_57<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.D = emulator.A;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_B_DD_58<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.E = emulator.B;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_C_DD_59<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.E = emulator.C;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_D_DD_5A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.E = emulator.D;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_E_DD_5B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.E = emulator.IXH;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_E_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.E = emulator.IXL;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Same displacement fetch and WZ update as LD_B_IX_plus_d, with E as the destination.
    /// </summary>
    private static int LD_E_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.E = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }

    private static int LD_E_A_DD_5F<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.E = emulator.A;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Writes only the high byte of IX; IXL keeps its value.
    /// </summary>
    private static int LD_IXH_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXH = emulator.B;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_IXH_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXH = emulator.C;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_IXH_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXH = emulator.D;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_IXH_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXH = emulator.E;

        return emulator.CompleteInstruction(false, 0);
    }

    private static int LD_IXH_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies the low byte of IX into the high byte. Example: IX=0x1234 becomes 0x3434.
    /// </summary>
    private static int LD_IXH_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXH = emulator.IXL;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// The destination is H itself, not IXH, unlike the LD_IXH_* handlers around it. The address
    /// comes from IX plus the signed displacement, which is also left in WZ.
    /// </summary>
    private static int LD_H_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.H = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }

    /// <summary>
    /// Copies A into the high byte of IX; IXL and F are unchanged.
    /// </summary>
    private static int LD_IXH_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXH = emulator.A;

        return emulator.CompleteInstruction(false, 0);
    }
}
