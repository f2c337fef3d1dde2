/*
 * Implements CB-prefixed Z80 operations as static generic step methods of Z80InstructionEmulator:
 * SLL (shift left with bit 0 forced to 1), SRL (logical shift right) and BIT tests of bits 0 to 3.
 * Each method first points opcodeStepTable back at OpcodeStepTableNoPrefix, then computes a result
 * and a complete new F byte, and ends by returning CompleteInstruction(true, n). Register forms
 * change only their register and F. The (HL) forms set address from HL and issue a MemoryRead
 * request through the handler, then use emulator.data as the operand. The shift forms then issue a
 * MemoryWrite of the result to the same address. Flags use the bit layout S=0x80, Z=0x40, 5=0x20,
 * H=0x10, 3=0x08, P/V=0x04, N=0x02, C=0x01.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// SLL C shifts C left one place and forces a 1 into bit 0, and old bit 7 goes to carry. The
    /// handler is a generic passed by ref, and the constraint allows a ref struct, so a struct
    /// handler is neither boxed nor copied.
    /// </summary>
    static int SLL_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      // The pre-shift value is kept because carry comes from its bit 7, which the byte cast below
      // drops.
      byte stash = emulator.C;
      // Example: C = 0x80 gives 0x100 | 1 = 0x101, cast to 0x01, while C = 0xFF stays 0xFF. Bit 0
      // of the result is always 1, so the result is never zero.
      emulator.C = (byte)(emulator.C << 1 | 1);
      // Building f from the masked result leaves H (0x10) and N (0x02) clear, because no later
      // step sets them.
      int f = emulator.C & 0xA8; // S, 5 and 3.
      f |= (stash >> 7) & 1; // C = bit 7 of original value.
      // PopCount counts the set bits. Inverting the count and keeping bit 0 yields 1 for an even
      // count, which is shifted into bit 2. For 0x01 the count is 1, so P/V is 0. For 0xFF the
      // count is 8, so P/V is 1.
      f |= (~BitOperations.PopCount((uint)emulator.C) & 1) << 2; // P/V = even parity
      // BitCast turns the bool into 1 or 0 without a branch. Because SLL always sets bit 0, this
      // term is always 0 in every SLL method.
      f |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6; // Z.
      // F is replaced whole, so no earlier flag survives. C = 0xFF ends with F = 0xA8 | 0x01 |
      // 0x04 = 0xAD.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same steps as SLL C, applied to D. Example: D = 0x40 becomes 0x81 with carry 0 and S set.
    /// Two bits are set, so P/V is 1 and F = 0x84.
    /// </summary>
    static int SLL_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.D;
      emulator.D = (byte)(emulator.D << 1 | 1);
      int f = emulator.D & 0xA8; // S, 5 and 3.
      f |= (stash >> 7) & 1; // C = bit 7 of original value.
      f |= (~BitOperations.PopCount((uint)emulator.D) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Example: E = 0x14 becomes 0x29. Then 0x29 &amp; 0xA8 = 0x28 copies bits 5 and 3 into F.
    /// Three set bits give P/V 0, so F = 0x28.
    /// </summary>
    static int SLL_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.E;
      emulator.E = (byte)(emulator.E << 1 | 1);
      int f = emulator.E & 0xA8; // S, 5 and 3.
      f |= (stash >> 7) & 1; // C = bit 7 of original value.
      f |= (~BitOperations.PopCount((uint)emulator.E) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Example: H = 0xC0 becomes 0x81 with carry 1 from the old bit 7. F = 0x80 | 0x01 | 0x04 =
    /// 0x85.
    /// </summary>
    static int SLL_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.H;
      emulator.H = (byte)(emulator.H << 1 | 1);
      int f = emulator.H & 0xA8; // S, 5 and 3.
      f |= (stash >> 7) & 1; // C = bit 7 of original value.
      f |= (~BitOperations.PopCount((uint)emulator.H) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same sequence applied to L; only L and F change.
    /// </summary>
    static int SLL_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.L;
      emulator.L = (byte)(emulator.L << 1 | 1);
      int f = emulator.L & 0xA8; // S, 5 and 3.
      f |= (stash >> 7) & 1; // C = bit 7 of original value.
      f |= (~BitOperations.PopCount((uint)emulator.L) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Read-modify-write form of SLL on the byte addressed by HL.
    /// </summary>
    static int SLL_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      // address is set once and reused for both the read and the write request, so both name the
      // same location.
      emulator.address = emulator.HL;
      // After this request the code treats emulator.data as the byte at address, and the shift
      // below works on data rather than on a register.
      handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
      byte stash = emulator.data;
      // data holds the shifted byte so that the write request below sends the result.
      emulator.data = (byte)(emulator.data << 1 | 1);
      int f = emulator.data & 0xA8; // S, 5 and 3.
      f |= (stash >> 7) & 1; // C = bit 7 of original value.
      f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Z.
      emulator.F = (byte)f;
      // The write comes after the flag computation, so F already holds the new flags when the
      // handler receives the request.
      handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
      // Passes 7 as the second argument where the register forms pass 0.
      return emulator.CompleteInstruction(true, 7); }

    /// <summary>
    /// Same steps applied to the accumulator. Example: A = 0x00 becomes 0x01, with carry 0, one set
    /// bit so P/V 0, and F = 0x00.
    /// </summary>
    static int SLL_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.A;
      emulator.A = (byte)(emulator.A << 1 | 1);
      int f = emulator.A & 0xA8; // S, 5 and 3.
      f |= (stash >> 7) & 1; // C = bit 7 of original value.
      f |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// SRL B is a logical right shift: old bit 0 moves to carry and bit 7 of the result is 0.
    /// </summary>
    static int SRL_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      // The original value is needed because carry comes from its bit 0, which the shift discards.
      byte stash = emulator.B;
      // A byte shifted right by one is at most 0x7F, so the mask leaves the value unchanged. Bit 7
      // of the result is always 0, so S is always clear after SRL.
      emulator.B = (byte)((emulator.B >> 1) & 0x7F);
      // Unlike SLL, f starts from the carry and the S/5/3 bits are added next; the order is
      // irrelevant because they occupy different bits.
      int f = stash & 1;
      f |= emulator.B & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.B) & 1) << 2; // P/V = even parity
      // Z is set only when B was 0x00 or 0x01. Example: B = 0x01 gives 0x00 with carry 1; zero set
      // bits count as even, so P/V is 1 and F = 0x45.
      f |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Example: C = 0x50 gives 0x28 with carry 0, and bits 5 and 3 are copied into F. Two set bits
    /// give P/V 1, so F = 0x2C.
    /// </summary>
    static int SRL_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.C;
      emulator.C = (byte)((emulator.C >> 1) & 0x7F);
      int f = stash & 1;
      f |= emulator.C & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.C) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Example: D = 0xFF gives 0x7F with carry 1. Seven set bits give P/V 0, so F = 0x28 | 0x01 =
    /// 0x29.
    /// </summary>
    static int SRL_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.D;
      emulator.D = (byte)((emulator.D >> 1) & 0x7F);
      int f = stash & 1;
      f |= emulator.D & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.D) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as SRL B applied to E. H and N end up clear because nothing sets 0x10 or 0x02.
    /// </summary>
    static int SRL_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.E;
      emulator.E = (byte)((emulator.E >> 1) & 0x7F);
      int f = stash & 1;
      f |= emulator.E & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.E) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Example: H = 0x02 gives 0x01 with carry 0. One set bit gives P/V 0, the result is not zero,
    /// and F = 0x00.
    /// </summary>
    static int SRL_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.H;
      emulator.H = (byte)((emulator.H >> 1) & 0x7F);
      int f = stash & 1;
      f |= emulator.H & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.H) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same sequence applied to L; only L and F change.
    /// </summary>
    static int SRL_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.L;
      emulator.L = (byte)((emulator.L >> 1) & 0x7F);
      int f = stash & 1;
      f |= emulator.L & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.L) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Memory form: reads the byte at HL, shifts emulator.data, then writes it back to the same
    /// address.
    /// </summary>
    static int SRL_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      emulator.address = emulator.HL;
      // The shift below operates on emulator.data as it stands after this read request.
      handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
      byte stash = emulator.data;
      emulator.data = (byte)((emulator.data >> 1) & 0x7F);
      int f = stash & 1;
      f |= emulator.data & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Z.
      emulator.F = (byte)f;
      // The write request carries the shifted data after F is final, mirroring SLL (HL).
      handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
      // Passes 7, the same value as SLL (HL).
      return emulator.CompleteInstruction(true, 7); }

    /// <summary>
    /// Example: A = 0x80 gives 0x40 with carry 0 and one set bit, so F = 0x00. S is clear here as
    /// in every SRL.
    /// </summary>
    static int SRL_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      byte stash = emulator.A;
      emulator.A = (byte)((emulator.A >> 1) & 0x7F);
      int f = stash & 1;
      f |= emulator.A & 0xA8;
      f |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2; // P/V = even parity
      f |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6; // Z.
      emulator.F = (byte)f;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// BIT 0,B tests bit 0 of B and rewrites F. B itself is not modified.
    /// </summary>
    static int BIT_0x00_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      // bit keeps the isolated bit in its own position (1 << n when set), so the later tests
      // compare with 0 rather than with 1.
      int bit = emulator.B & (1 << 0);
      // Starts with H (0x10) set. N stays clear because nothing adds 0x02.
      int tmp = 0x10;
      // Flags 5 and 3 are copied from the tested register, not from the mask.
      tmp |= emulator.B & 0x28;
      // Only a mask of 0x80 could set S here. With mask 1 << 0 this term is always 0.
      tmp |= bit & 0x80;
      // Carry is the only flag carried over from the old F.
      tmp |= emulator.F & 0x01;
      // P/V mirrors Z: both are 1 exactly when the tested bit is 0.
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      // Example: B = 0x2A (bit 0 clear) gives 0x10 | 0x28 | 0x04 | 0x40 = 0x7C plus the old carry.
      // B = 0x01 gives 0x10 plus the old carry.
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as BIT 0,B applied to C.
    /// </summary>
    static int BIT_0x00_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.C & (1 << 0);
      int tmp = 0x10;
      tmp |= emulator.C & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Example: D = 0xFE has bit 0 clear, and 0xFE &amp; 0x28 = 0x28, so F = 0x7C | old carry.
    /// </summary>
    static int BIT_0x00_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.D & (1 << 0);
      int tmp = 0x10;
      tmp |= emulator.D & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as BIT 0,B applied to E.
    /// </summary>
    static int BIT_0x00_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.E & (1 << 0);
      int tmp = 0x10;
      tmp |= emulator.E & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x00_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      // bit is 0 or 1 here, and only its zero test reaches F.
      int bit = emulator.H & (1 << 0);
      int tmp = 0x10;
      tmp |= emulator.H & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as BIT 0,B applied to L.
    /// </summary>
    static int BIT_0x00_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.L & (1 << 0);
      int tmp = 0x10;
      tmp |= emulator.L & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Memory form of BIT 0: it only issues a read, with no write request, so the byte at HL is
    /// unchanged.
    /// </summary>
    static int BIT_0x00_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      emulator.address = emulator.HL;
      // The tested bit comes from emulator.data as it stands after this read request.
      handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
      int bit = emulator.data & (1 << 0);
      int tmp = 0x10;
      // Flags 5 and 3 come from W rather than from the byte read, so they do not follow the
      // operand as they do in the register forms.
      tmp |= emulator.W & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      // Passes 4 where the shift (HL) forms pass 7 and the register forms pass 0.
      return emulator.CompleteInstruction(true, 4); }

    /// <summary>
    /// Same as BIT 0,B applied to A.
    /// </summary>
    static int BIT_0x00_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.A & (1 << 0);
      int tmp = 0x10;
      tmp |= emulator.A & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// BIT 1 forms use mask 1 &lt;&lt; 1 = 0x02, so bit is 0 or 2. The == 0 tests work the same for
    /// any nonzero value.
    /// </summary>
    static int BIT_0x01_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.B & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.B & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      // Example: B = 0x02 gives bit = 2 and F = 0x10 | old carry. B = 0x28 has bit 1 clear, so F =
      // 0x7C | old carry.
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as BIT 1,B applied to C.
    /// </summary>
    static int BIT_0x01_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.C & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.C & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x01_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.D & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.D & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as BIT 1,B applied to E.
    /// </summary>
    static int BIT_0x01_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.E & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.E & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x01_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.H & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.H & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x01_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.L & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.L & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same read-only pattern as BIT 0,(HL) with mask 0x02. Flags 5 and 3 again come from W.
    /// </summary>
    static int BIT_0x01_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      emulator.address = emulator.HL;
      handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
      int bit = emulator.data & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.W & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 4); }

    /// <summary>
    /// Same as BIT 1,B applied to A.
    /// </summary>
    static int BIT_0x01_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.A & (1 << 1);
      int tmp = 0x10;
      tmp |= emulator.A & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// BIT 2 uses mask 1 &lt;&lt; 2 = 0x04. The masked bit reaches tmp only through the 0x80 mask,
    /// so its value never lands in the P/V position directly.
    /// </summary>
    static int BIT_0x02_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.B & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.B & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      // Example: B = 0x04 gives bit = 4, so Z and P/V stay 0 and F = 0x10 | old carry.
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x02_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.C & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.C & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x02_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.D & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.D & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as BIT 2,B applied to E.
    /// </summary>
    static int BIT_0x02_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.E & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.E & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x02_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.H & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.H & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x02_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.L & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.L & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same read-only pattern with mask 0x04. Flags 5 and 3 come from W, and the byte at HL is not
    /// written.
    /// </summary>
    static int BIT_0x02_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      emulator.address = emulator.HL;
      handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
      int bit = emulator.data & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.W & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 4); }

    /// <summary>
    /// Same as BIT 2,B applied to A.
    /// </summary>
    static int BIT_0x02_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.A & (1 << 2);
      int tmp = 0x10;
      tmp |= emulator.A & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// BIT 3 uses mask 0x08, the same position as flag 3. Because flag 3 is copied from the
    /// register, it always equals the tested bit.
    /// </summary>
    static int BIT_0x03_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.B & (1 << 3);
      int tmp = 0x10;
      tmp |= emulator.B & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      // Example: B = 0x08 gives bit = 8 and F = 0x10 | 0x08 | old carry, which is 0x18 or 0x19.
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x03_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.C & (1 << 3);
      int tmp = 0x10;
      tmp |= emulator.C & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Same as BIT 3,B applied to D.
    /// </summary>
    static int BIT_0x03_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.D & (1 << 3);
      int tmp = 0x10;
      tmp |= emulator.D & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    static int BIT_0x03_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.E & (1 << 3);
      int tmp = 0x10;
      tmp |= emulator.E & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }

    /// <summary>
    /// Example: H = 0x20 has bit 3 clear and flag 5 copied, so F = 0x10 | 0x20 | 0x04 | 0x40 = 0x74
    /// plus the old carry.
    /// </summary>
    static int BIT_0x03_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
      int bit = emulator.H & (1 << 3);
      int tmp = 0x10;
      tmp |= emulator.H & 0x28;
      tmp |= bit & 0x80;
      tmp |= emulator.F & 0x01;
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 2; // P/V
      tmp |= Unsafe.BitCast<bool, byte>(bit== 0) << 6; // Z
      emulator.F = (byte)tmp;
      return emulator.CompleteInstruction(true, 0); }
}
