/*
 * Emulates Z80 instructions: IY-based SUB, SBC, AND, XOR, OR and CP on IYH, IYL or the byte at IY
 * plus a signed displacement; IY stack, jump and load operations; two prefix redirects; and
 * IX-indexed RLC and RRC rotations that write back to memory and may also copy the result into a
 * register. Each handler takes the emulator and a bus handler by ref. For each memory access it
 * first sets address (and data for writes) and then calls OnActionRequired. It returns whatever
 * CompleteInstruction gives back. Most handlers begin by setting opcodeStepTable to
 * OpcodeStepTableNoPrefix, while the rotation handlers leave it alone and take their displacement
 * from latch. Every flag-setting handler builds the new flags in a local byte and assigns F once,
 * so F is read only as an input, as in SBC.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Subtracts IYL from A and rebuilds F from the int difference. For A = 0x10 and IYL = 0x20 the
    /// difference is -16, so A becomes 0xF0 and the borrow, sign and half-borrow bits are set.
    /// </summary>
    private static int SUB_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Done first so that the next opcode is dispatched through the no-prefix table, whatever
        // table routed control here.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var a = emulator.A;
        var s = emulator.IYL;
        // The difference stays an int so a negative value survives past the byte store below.
        // Every flag test that follows depends on those upper bits.
        var result = a - s;

        emulator.A = (byte)result;

        var flags = (byte)Flag.N;
        // 168 is 0xA8, so bits 7, 5 and 3 of the difference are copied into the flag byte
        // unchanged.
        flags |= (byte)(result & 168);
        // A negative difference shifted right arithmetically is -1, so the BitMasks.Flag0 bit is
        // set exactly when A was below the subtrahend. A non-negative difference shifts to 0.
        flags |= (byte)((result >> 8) & BitMasks.Flag0); // From http://z80-heaven.wikidot.com/flag-reg
        // Bit 7 is kept only when A and the subtrahend differ in sign and the difference's sign
        // differs from A, and shifting by 5 moves it to bit 2. For A = 0x80, s = 0x01 the
        // difference is 0x7F: 0x81 & 0xFF & 0x80 = 0x80, which becomes 0x04.
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        // Bit 4 of a ^ s ^ result is the borrow into bit 4. For A = 0x10, s = 0x01 the difference
        // is 0x0F, and 0x10 ^ 0x01 ^ 0x0F = 0x1E keeps bit 4.
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        // Tests the byte already stored in A, so the truncated value decides this bit. BitCast
        // turns the bool into 0 or 1 before the shift.
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same arithmetic and flags as SUB_IYL, but the subtrahend is the byte at IY plus a signed
    /// displacement that is read from the instruction stream.
    /// </summary>
    private static int SUB_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // The displacement byte is read from PC, and PC moves past it before the operand read so
        // it points at the next instruction.
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The displacement is sign-extended through sbyte, and the ushort cast wraps the sum. IY =
        // 0x0005 with 0xFE gives 0x0003, and IY = 0xFFFF with 0x01 gives 0x0000. The sum is also
        // left in WZ.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        // The second read reuses the data field, so the displacement is gone once this returns.
        // The lines below take data as the operand.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var a = emulator.A;
        var s = emulator.data;
        var result = a - s;

        emulator.A = (byte)result;

        var flags = (byte)Flag.N;
        flags |= (byte)(result & 168);
        flags |= (byte)((result >> 8) & BitMasks.Flag0); // From http://z80-heaven.wikidot.com/flag-reg
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// Like SUB_IYH, except that the F bit masked by BitMasks.Flag0 is also subtracted. That same
    /// mask position then receives the new borrow.
    /// </summary>
    private static int SBC_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var a = emulator.A;
        var s = emulator.IYH;
        // F is read here, before it is replaced below. With A = 0x00, IYH = 0x00 and that bit set,
        // the difference is -1, so A becomes 0xFF and the borrow bit comes back set.
        var result = a - s - (emulator.F & BitMasks.Flag0);

        emulator.A = (byte)result;

        var flags = (byte)Flag.N;
        flags |= (byte)(result & 168);
        flags |= (byte)((result >> 8) & BitMasks.Flag0); // From http://z80-heaven.wikidot.com/flag-reg
        // The overflow test uses only a, s and the final difference, so a borrow-in that pushes
        // the sign across the boundary is still caught. For 0x80 - 0x00 - 1 the difference is 0x7F
        // and bit 2 is set.
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        // The borrow-in is already part of the difference, so the XOR still shows the borrow into
        // bit 4. For 0x10 - 0x00 - 1 the difference is 0x0F and bit 4 is set.
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// SBC on IYL, with the same borrow-in and flag rules as SBC_IYH.
    /// </summary>
    private static int SBC_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var a = emulator.A;
        var s = emulator.IYL;
        var result = a - s - (emulator.F & BitMasks.Flag0);

        emulator.A = (byte)result;

        var flags = (byte)Flag.N;
        flags |= (byte)(result & 168);
        flags |= (byte)((result >> 8) & BitMasks.Flag0); // From http://z80-heaven.wikidot.com/flag-reg
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// The displacement fetch, address wrap and WZ update match SUB_IY_plus_n, followed by the SBC
    /// arithmetic with borrow-in.
    /// </summary>
    private static int SBC_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var a = emulator.A;
        var s = emulator.data;
        // Uses the F value from before this instruction. The two bus reads above do not write F.
        var result = a - s - (emulator.F & BitMasks.Flag0);

        emulator.A = (byte)result;

        var flags = (byte)Flag.N;
        flags |= (byte)(result & 168);
        flags |= (byte)((result >> 8) & BitMasks.Flag0); // From http://z80-heaven.wikidot.com/flag-reg
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// ANDs IYH into A. Every flag is rebuilt from the new A, starting from Flag.H.
    /// </summary>
    private static int AND_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A &= emulator.IYH;

        // Flag.H is the starting value, so it is always set here. N and the BitMasks.Flag0 bit are
        // never set because no code adds them.
        var flags = (byte)Flag.H;
        flags |= (byte)(emulator.A & 168);
        // PopCount counts the set bits, and ~count & 1 is 1 when that count is even. A = 0x03
        // gives 2, so the bit at BitNumbers.Flag2 is set. A = 0x01 gives 1, so it is cleared.
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND with IYL, with the same flag rules as AND_IYH.
    /// </summary>
    private static int AND_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A &= emulator.IYL;

        var flags = (byte)Flag.H;
        flags |= (byte)(emulator.A & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Fetches the displacement, reads the byte at IY plus it, and ANDs that byte into A. The flag
    /// rules match AND_IYH.
    /// </summary>
    private static int AND_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A &= emulator.data;

        var flags = (byte)Flag.H;
        flags |= (byte)(emulator.A & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// XORs IYH into A. Unlike AND, the flag byte starts from the result alone, so Flag.H, N and
    /// the BitMasks.Flag0 bit all end up clear.
    /// </summary>
    private static int XOR_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A ^= emulator.IYH;

        var flags = (byte)(emulator.A & 168);
        // Parity of the new A, computed as in AND_IYH. A = 0xFF has 8 set bits, which is even, so
        // the bit is set.
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR with IYL, with the same flag rules as XOR_IYH.
    /// </summary>
    private static int XOR_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A ^= emulator.IYL;

        var flags = (byte)(emulator.A & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// The memory operand is fetched as in SUB_IY_plus_n and then XORed into A. PC advances by one
    /// for the displacement.
    /// </summary>
    private static int XOR_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A ^= emulator.data;

        var flags = (byte)(emulator.A & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// ORs IYH into A, with the same flag layout as XOR. For A = 0x00 and IYH = 0x00 the zero and
    /// parity bits are both set.
    /// </summary>
    private static int OR_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A |= emulator.IYH;

        var flags = (byte)(emulator.A & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR with IYL, with the same flag rules as OR_IYH.
    /// </summary>
    private static int OR_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A |= emulator.IYL;

        var flags = (byte)(emulator.A & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Reads the byte at IY plus the fetched displacement and ORs it into A, setting flags as
    /// OR_IYH does.
    /// </summary>
    private static int OR_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A |= emulator.data;

        var flags = (byte)(emulator.A & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.A) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.A == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// Compares by subtracting IYH from A without storing the difference, so A is unchanged and
    /// only F is written.
    /// </summary>
    private static int CP_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var a = emulator.A;
        var s = emulator.IYH;
        var result = a - s;
        var flags = (byte)Flag.N;
        // Bits 3 and 5 come from the operand, not from the difference. This is where CP differs
        // from SUB_IYL.
        flags |= (byte)(s & BitMasks.Flags35);
        // Bit 7 is copied from the int difference. For A = 0x00, IYH = 0x01 the difference is -1,
        // so bit 7 is set.
        flags |= (byte)(result & BitMasks.Flag7);
        flags |= (byte)((result >> 8) & BitMasks.Flag0);
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        // The zero test uses the int difference. That difference lies between -255 and 255, so it
        // is zero only when A equals IYH.
        flags |= (byte)(Unsafe.BitCast<bool, byte>(result == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Compare with IYL, with the same flag rules as CP_IYH.
    /// </summary>
    private static int CP_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var a = emulator.A;
        var s = emulator.IYL;
        var result = a - s;
        var flags = (byte)Flag.N;
        flags |= (byte)(s & BitMasks.Flags35);
        flags |= (byte)(result & BitMasks.Flag7);
        flags |= (byte)((result >> 8) & BitMasks.Flag0);
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(result == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Compares A with the byte at IY plus the fetched displacement. Bits 3 and 5 are taken from
    /// that memory byte.
    /// </summary>
    private static int CP_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var a = emulator.A;
        var s = emulator.data;
        var result = a - s;
        var flags = (byte)Flag.N;
        flags |= (byte)(s & BitMasks.Flags35);
        flags |= (byte)(result & BitMasks.Flag7);
        flags |= (byte)((result >> 8) & BitMasks.Flag0);
        flags |= (byte)(((a ^ s) & (result ^ a) & 0x80) >> 5);
        flags |= (byte)((a ^ s ^ result) & BitMasks.Flag4);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(result == 0) << BitNumbers.Flag6);

        emulator.F = flags;

        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// The table written last wins, so this handler leaves opcodeStepTable on
    /// OpcodeStepTablePrefixDD and passes false to CompleteInstruction.
    /// </summary>
    private static int FDDD_Redirect<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.opcodeStepTable = OpcodeStepTablePrefixDD;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Reads the low byte at SP and the high byte at SP + 1, puts them into IY, and moves SP up by
    /// two. With SP = 0xFFFF the reads go to 0xFFFF and 0x0000, and SP ends at 0x0001.
    /// </summary>
    private static int POP_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.SP;
        // The advanced stack pointer is kept in a local, and SP is written only after both reads
        // have been requested.
        var sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var l = emulator.data;

        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var h = emulator.data;

        emulator.SP = sp;
        // Little-endian: the byte from the lower address is the low half. For 0x34 followed by
        // 0x12, IY becomes 0x1234.
        emulator.IY = (ushort)((h << 8) | l);

        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Swaps IY with the two bytes at SP and SP + 1, leaving SP unchanged. The old memory word also
    /// goes to W and Z.
    /// </summary>
    private static int EX_SP_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.SP;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var l = emulator.data;

        // The high byte is read from SP + 1 wrapped to 16 bits. The address stays there, so the
        // first write below goes back to that same byte.
        emulator.address = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var h = emulator.data;

        // Both writes use IYH and IYL before IY is replaced at the end. Assigning IY earlier would
        // write the memory value back to itself.
        emulator.data = emulator.IYH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.address = emulator.SP;
        emulator.data = emulator.IYL;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // h and l were captured before the writes, so IY receives the old memory contents. W and Z
        // get the same bytes.
        emulator.IY = (ushort)((h << 8) | l);
        emulator.W = h;
        emulator.Z = l;

        return emulator.CompleteInstruction(false, 15);
    }

    /// <summary>
    /// Writes IYH at SP - 1 and IYL at SP - 2, then stores SP - 2. This puts the low byte at the
    /// lower address, the order POP_IY reads back.
    /// </summary>
    private static int PUSH_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // The ushort cast wraps below zero. With SP = 0x0000 the writes go to 0xFFFF and 0xFFFE,
        // and SP becomes 0xFFFE.
        var sp = (ushort)(emulator.SP - 1);

        emulator.address = sp;
        emulator.data = emulator.IYH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;

        emulator.address = sp;
        emulator.data = emulator.IYL;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.SP = sp;

        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Copies IY into PC with no bus access, so execution continues at the address held in IY.
    /// </summary>
    private static int JP_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.PC = emulator.IY;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Ends with opcodeStepTable on OpcodeStepTablePrefixED, the last assignment, and passes false
    /// to CompleteInstruction like FDDD_Redirect.
    /// </summary>
    private static int FDED_Redirect<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.opcodeStepTable = OpcodeStepTablePrefixED;

        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// A direct register copy from IY to SP with no memory access.
    /// </summary>
    private static int LD_SP_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.SP = emulator.IY;

        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Rotates the byte at IX plus the displacement in latch one bit left, with the old bit 7 going
    /// into bit 0. It stores the result both in B and back to memory. No displacement is fetched
    /// here, and opcodeStepTable is not touched.
    /// </summary>
    private static int RLC_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // latch must already hold the displacement when this runs. It is sign-extended like the
        // fetched ones, and the sum is wrapped and kept in WZ.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The byte before the rotation is saved because the rotation overwrites data and the carry
        // comes from its old bit 7.
        var oldData = emulator.data;
        // The left shift produces an int, and the byte cast drops bit 8. 0x81 gives 0x102 | 0x01 =
        // 0x103, which is stored as 0x03.
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        emulator.B = emulator.data;

        var flags = (byte)(emulator.data & 168);
        // The old bit 7 moves into the BitMasks.Flag0 position. For 0x81 that bit is set.
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        // address still holds WZ, so the rotated byte goes back to the location it was read from.
        // This happens after the register copy and after F is assigned.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotation and write-back as RLC_IX_plus_d_B, with the result copied into C.
    /// </summary>
    private static int RLC_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        emulator.C = emulator.data;

        var flags = (byte)(emulator.data & 168);
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotation and write-back as RLC_IX_plus_d_B, with the result copied into D.
    /// </summary>
    private static int RLC_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        emulator.D = emulator.data;

        var flags = (byte)(emulator.data & 168);
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotation and write-back as RLC_IX_plus_d_B, with the result copied into E.
    /// </summary>
    private static int RLC_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        emulator.E = emulator.data;

        var flags = (byte)(emulator.data & 168);
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotation and write-back as RLC_IX_plus_d_B, with the result copied into H.
    /// </summary>
    private static int RLC_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        emulator.H = emulator.data;

        var flags = (byte)(emulator.data & 168);
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotation and write-back as RLC_IX_plus_d_B, with the result copied into L.
    /// </summary>
    private static int RLC_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        emulator.L = emulator.data;

        var flags = (byte)(emulator.data & 168);
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Rotates left and writes back to memory only, with no register copy. Flags are set as in
    /// RLC_IX_plus_d_B.
    /// </summary>
    private static int RLC_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));

        var flags = (byte)(emulator.data & 168);
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same rotation and write-back as RLC_IX_plus_d_B, with the result copied into A.
    /// </summary>
    private static int RLC_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data << 1) | (emulator.data >> 7));
        emulator.A = emulator.data;

        var flags = (byte)(emulator.data & 168);
        flags |= (byte)((oldData >> 7) & BitMasks.Flag0);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Rotates the byte at IX plus the displacement in latch one bit right, with the old bit 0
    /// going into bit 7. It stores the result in B and writes it back to the same address.
    /// </summary>
    private static int RRC_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        // Bits above 7 from the left shift are dropped by the cast. 0x03 gives 0x01 | 0x180 =
        // 0x181, which is stored as 0x81.
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data << 7));
        emulator.B = emulator.data;

        // The flag byte starts from the masked low bit of the byte before rotation. For 0x03 that
        // is the bit rotated out of position 0.
        var flags = (byte)(oldData & BitMasks.Flag0);
        flags |= (byte)(emulator.data & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same right rotation and write-back as RRC_IX_plus_d_B, with the result copied into C.
    /// </summary>
    private static int RRC_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data << 7));
        emulator.C = emulator.data;

        var flags = (byte)(oldData & BitMasks.Flag0);
        flags |= (byte)(emulator.data & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same right rotation and write-back as RRC_IX_plus_d_B, with the result copied into D.
    /// </summary>
    private static int RRC_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data << 7));
        emulator.D = emulator.data;

        var flags = (byte)(oldData & BitMasks.Flag0);
        flags |= (byte)(emulator.data & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same right rotation and write-back as RRC_IX_plus_d_B, with the result copied into E.
    /// </summary>
    private static int RRC_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data << 7));
        emulator.E = emulator.data;

        var flags = (byte)(oldData & BitMasks.Flag0);
        flags |= (byte)(emulator.data & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same right rotation and write-back as RRC_IX_plus_d_B, with the result copied into H.
    /// </summary>
    private static int RRC_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data << 7));
        emulator.H = emulator.data;

        var flags = (byte)(oldData & BitMasks.Flag0);
        flags |= (byte)(emulator.data & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }

    /// <summary>
    /// Same right rotation and write-back as RRC_IX_plus_d_B, with the result copied into L.
    /// </summary>
    private static int RRC_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var oldData = emulator.data;
        emulator.data = (byte)((emulator.data >> 1) | (emulator.data << 7));
        emulator.L = emulator.data;

        var flags = (byte)(oldData & BitMasks.Flag0);
        flags |= (byte)(emulator.data & 168);
        flags |= (byte)((~BitOperations.PopCount(emulator.data) & 1) << BitNumbers.Flag2);
        flags |= (byte)(Unsafe.BitCast<bool, byte>(emulator.data == 0) << BitNumbers.Flag6);
        emulator.F = flags;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 9);
    }
}
