/*
 * Implements single-step handlers for Z80 register instructions: 8-bit add, add with carry,
 * subtract, subtract with carry, AND, XOR, OR and compare against A, plus register-pair exchanges,
 * a jump through HL, clearing iff1/iff2, and left circular rotates of B through L. Each handler is
 * a static method that takes the emulator and reads and writes its register properties directly.
 * Flag-producing handlers rebuild F from zero instead of editing the old bits; ADC and SBC read
 * only the incoming carry. Those handlers copy the new F into Q, while the exchange, jump and iff
 * handlers set Q to 0. The flag bits used are S 0x80, Z 0x40, bit 5 0x20, H 0x10, bit 3 0x08, P/V
 * 0x04, N 0x02 and C 0x01.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Adds H to A with no carry-in. The sum stays an int, so a value above 0xFF remains visible
    /// for the carry. For example, A=0x80 and H=0x80 give 0x100: A becomes 0x00, and carry, zero
    /// and overflow are set.
    /// </summary>
    private static void Overlap71(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var h = emulator.H;
        var result = a + h;
        emulator.A = (byte)result;

        // The mask 0xa8 copies sign and the undocumented bits 5 and 3 from the low byte of the
        // sum. N stays clear because the flags start from this value alone.
        int flags = result & 0xa8;
        // Bit 8 of the int sum is the carry out. The largest sum without carry-in is
        // 0xFF+0xFF=0x1FE, so only bit 8 can be set above the byte.
        flags |= (result >> 8) & 0x01;
        // Bit 7 survives only when the result's sign differs from the signs of both operands,
        // which is signed overflow. Shifting right by 5 moves it to P/V at 0x04.
        flags |= ((result ^ a) & (result ^ h) & 0x80) >> 5;
        // Bit 4 of the three-way XOR is the carry that entered bit 4, which is the half-carry. For
        // example, 0x0F+0x01=0x10, and 0x0F^0x01^0x10=0x1E masks to 0x10.
        flags |= (a ^ h ^ result) & 0x10;
        // Zero is tested on the truncated A, not on the int sum, so 0x100 counts as zero. The bool
        // reinterpreted as a byte is 1 for true, and the shift places it at bit 6.
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        // Q receives the freshly written F, as in every flag-setting handler here.
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds L to A. The flags are built by the same formulas as Overlap71.
    /// </summary>
    private static void Overlap72(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var l = emulator.L;
        var result = a + l;
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ l) & 0x80) >> 5;
        flags |= (a ^ l ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds A to itself. Both locals hold the original A, so the doubling uses the old value. For
    /// example, A=0x40 gives 0x80: sign and overflow are set, and carry is clear.
    /// </summary>
    private static void Overlap73(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var a2 = emulator.A;
        var result = a + a2;
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ a2) & 0x80) >> 5;
        flags |= (a ^ a2 ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds B plus the carry bit of F to A. The largest sum, 0xFF+0xFF+1=0x1FF, still keeps the
    /// carry at bit 8. For example, A=0xFF, B=0x00 with carry 1 gives 0x100: A=0, and Z, C and H
    /// are set.
    /// </summary>
    private static void Overlap74(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var b = emulator.B;
        // The carry-in must be read from F here, before F is replaced below.
        var result = a + b + (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ b) & 0x80) >> 5;
        flags |= (a ^ b ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds C plus the carry to A. The flags follow the same formulas as Overlap74.
    /// </summary>
    private static void Overlap75(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var c = emulator.C;
        var result = a + c + (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ c) & 0x80) >> 5;
        flags |= (a ^ c ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds D plus the carry to A. The flags follow the same formulas as Overlap74.
    /// </summary>
    private static void Overlap76(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var d = emulator.D;
        var result = a + d + (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ d) & 0x80) >> 5;
        flags |= (a ^ d ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds E plus the carry to A. The flags follow the same formulas as Overlap74.
    /// </summary>
    private static void Overlap77(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var e = emulator.E;
        var result = a + e + (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ e) & 0x80) >> 5;
        flags |= (a ^ e ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds H plus the carry to A. The flags follow the same formulas as Overlap74.
    /// </summary>
    private static void Overlap78(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var h = emulator.H;
        var result = a + h + (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ h) & 0x80) >> 5;
        flags |= (a ^ h ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds L plus the carry to A. The flags follow the same formulas as Overlap74.
    /// </summary>
    private static void Overlap79(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var l = emulator.L;
        var result = a + l + (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ l) & 0x80) >> 5;
        flags |= (a ^ l ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Adds A to itself plus the carry. For example, A=0x80 with carry 1 gives 0x101: A=0x01, and
    /// carry and overflow are set, because two negative operands produced a positive byte.
    /// </summary>
    private static void Overlap80(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var a2 = emulator.A;
        var result = a + a2 + (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((result ^ a) & (result ^ a2) & 0x80) >> 5;
        flags |= (a ^ a2 ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts B from A as an int. When B exceeds A the difference is negative, and an arithmetic
    /// right shift keeps bit 8 set, which gives the borrow. For example, A=0x10 and B=0x20 give
    /// -16: A=0xF0, with S and C set and H clear.
    /// </summary>
    private static void Overlap81(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var b = emulator.B;
        var result = a - b;
        emulator.A = (byte)result;

        // N is preset to 0x02 because every subtract and compare handler marks a subtraction.
        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        // For subtraction, overflow needs operands of opposite sign (bit 7 of a^b) and a result
        // whose sign differs from A's. Bit 7 is shifted down to P/V.
        flags |= ((a ^ b) & (result ^ a) & 0x80) >> 5;
        // This is the same bit 4 XOR as for addition; here it yields the borrow into bit 4.
        flags |= (a ^ b ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts C from A. The flags follow Overlap81.
    /// </summary>
    private static void Overlap82(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var c = emulator.C;
        var result = a - c;
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ c) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ c ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts D from A. The flags follow Overlap81.
    /// </summary>
    private static void Overlap83(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var d = emulator.D;
        var result = a - d;
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ d) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ d ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts E from A. The flags follow Overlap81.
    /// </summary>
    private static void Overlap84(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var e = emulator.E;
        var result = a - e;
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ e) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ e ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts H from A. The flags follow Overlap81.
    /// </summary>
    private static void Overlap85(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var h = emulator.H;
        var result = a - h;
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ h) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ h ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts L from A. The flags follow Overlap81.
    /// </summary>
    private static void Overlap86(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var l = emulator.L;
        var result = a - l;
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ l) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ l ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts A from itself, so the result is always 0. Only N and Z end up set, giving F=0x42.
    /// </summary>
    private static void Overlap87(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var a2 = emulator.A;
        var result = a - a2;
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ a2) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ a2 ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts B and the incoming carry from A. For example, A=0x00, B=0xFF with carry 1 gives
    /// -256: A=0, Z is set because it is tested on the truncated A, and C is set because
    /// -256&gt;&gt;8 is -1.
    /// </summary>
    private static void Overlap88(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var b = emulator.B;
        // The carry is read from the old F before F is rebuilt, so the order of these lines
        // matters.
        var result = a - b - (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ b) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ b ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts C and the carry from A. The flags follow Overlap88.
    /// </summary>
    private static void Overlap89(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var c = emulator.C;
        var result = a - c - (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ c) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ c ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts D and the carry from A. The flags follow Overlap88.
    /// </summary>
    private static void Overlap90(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var d = emulator.D;
        var result = a - d - (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ d) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ d ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts E and the carry from A. The flags follow Overlap88.
    /// </summary>
    private static void Overlap91(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var e = emulator.E;
        var result = a - e - (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ e) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ e ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts H and the carry from A. The flags follow Overlap88.
    /// </summary>
    private static void Overlap92(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var h = emulator.H;
        var result = a - h - (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ h) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ h ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts L and the carry from A. The flags follow Overlap88.
    /// </summary>
    private static void Overlap93(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var l = emulator.L;
        var result = a - l - (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ l) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ l ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts A and the carry from A, so the result is 0 without carry and -1 with it. With
    /// carry, A becomes 0xFF and F becomes 0xBB: S, bits 5 and 3, H, N and C are set, and Z is
    /// clear.
    /// </summary>
    private static void Overlap94(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var a2 = emulator.A;
        var result = a - a2 - (emulator.F & 0x01);
        emulator.A = (byte)result;

        int flags = 0x02;
        flags |= result & 0xa8;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ a2) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ a2 ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ANDs B into A. H is preset to 0x10, while N and C stay clear because nothing else ORs them
    /// in.
    /// </summary>
    private static void Overlap95(Z80StepEmulator emulator)
    {
        emulator.A &= emulator.B;

        int flags = 0x10;
        flags |= emulator.A & 0xa8;
        // PopCount's bit 0 is 1 for an odd number of set bits, so inverting it marks even parity,
        // which is shifted into P/V. For example, A=0x03 has two bits and sets P/V, while A=0x07
        // has three bits and clears it.
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ANDs C into A. The flags follow Overlap95, with H set.
    /// </summary>
    private static void Overlap96(Z80StepEmulator emulator)
    {
        emulator.A &= emulator.C;

        int flags = 0x10;
        flags |= emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ANDs D into A. The flags follow Overlap95, with H set.
    /// </summary>
    private static void Overlap97(Z80StepEmulator emulator)
    {
        emulator.A &= emulator.D;

        int flags = 0x10;
        flags |= emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ANDs E into A. The flags follow Overlap95, with H set.
    /// </summary>
    private static void Overlap98(Z80StepEmulator emulator)
    {
        emulator.A &= emulator.E;

        int flags = 0x10;
        flags |= emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ANDs H into A. The flags follow Overlap95, with H set.
    /// </summary>
    private static void Overlap99(Z80StepEmulator emulator)
    {
        emulator.A &= emulator.H;

        int flags = 0x10;
        flags |= emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ANDs L into A. The flags follow Overlap95, with H set.
    /// </summary>
    private static void Overlap100(Z80StepEmulator emulator)
    {
        emulator.A &= emulator.L;

        int flags = 0x10;
        flags |= emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ANDs A with itself, which leaves A unchanged. Only the flags are recomputed from the current
    /// A, with H set.
    /// </summary>
    private static void Overlap101(Z80StepEmulator emulator)
    {
        int flags = 0x10;
        flags |= emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XORs B into A. Unlike AND, no half-carry is preset, so H, N and C are all clear.
    /// </summary>
    private static void Overlap102(Z80StepEmulator emulator)
    {
        emulator.A ^= emulator.B;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XORs C into A. The flags follow Overlap102.
    /// </summary>
    private static void Overlap103(Z80StepEmulator emulator)
    {
        emulator.A ^= emulator.C;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XORs D into A. The flags follow Overlap102.
    /// </summary>
    private static void Overlap104(Z80StepEmulator emulator)
    {
        emulator.A ^= emulator.D;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XORs E into A. The flags follow Overlap102.
    /// </summary>
    private static void Overlap105(Z80StepEmulator emulator)
    {
        emulator.A ^= emulator.E;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XORs H into A. The flags follow Overlap102.
    /// </summary>
    private static void Overlap106(Z80StepEmulator emulator)
    {
        emulator.A ^= emulator.H;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XORs L into A. The flags follow Overlap102.
    /// </summary>
    private static void Overlap107(Z80StepEmulator emulator)
    {
        emulator.A ^= emulator.L;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XORs A with itself, which always gives zero, so A is set to 0 directly. The flag code then
    /// yields only Z and P/V (zero set bits is even parity), giving F=0x44.
    /// </summary>
    private static void Overlap108(Z80StepEmulator emulator)
    {
        emulator.A = 0;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ORs B into A. The flags follow the XOR rule: S, bits 5 and 3, parity and Z, with H, N and C
    /// clear.
    /// </summary>
    private static void Overlap109(Z80StepEmulator emulator)
    {
        emulator.A |= emulator.B;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ORs C into A. The flags follow Overlap109.
    /// </summary>
    private static void Overlap110(Z80StepEmulator emulator)
    {
        emulator.A |= emulator.C;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ORs D into A. The flags follow Overlap109.
    /// </summary>
    private static void Overlap111(Z80StepEmulator emulator)
    {
        emulator.A |= emulator.D;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ORs E into A. The flags follow Overlap109.
    /// </summary>
    private static void Overlap112(Z80StepEmulator emulator)
    {
        emulator.A |= emulator.E;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ORs H into A. The flags follow Overlap109.
    /// </summary>
    private static void Overlap113(Z80StepEmulator emulator)
    {
        emulator.A |= emulator.H;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ORs L into A. The flags follow Overlap109.
    /// </summary>
    private static void Overlap114(Z80StepEmulator emulator)
    {
        emulator.A |= emulator.L;

        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// ORs A with itself, which leaves A unchanged. The flags come from the current A, and the only
    /// difference from Overlap101 is that H stays clear.
    /// </summary>
    private static void Overlap115(Z80StepEmulator emulator)
    {
        int flags = emulator.A & 0xa8;
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with B by subtracting, but never writes A. S, carry, overflow, half-carry and Z
    /// come from the int difference. The int lies in -255..255, so it is zero only when A equals B.
    /// </summary>
    private static void Overlap116(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var b = emulator.B;
        var result = a - b;

        int flags = 0x02;
        // Bits 5 and 3 are copied from the operand B, not from the difference, unlike the subtract
        // handlers.
        flags |= b & 0x28;
        // Only the sign bit is taken from the difference, because bits 5 and 3 were already
        // supplied by the operand.
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ b) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ b ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with C. The flags follow Overlap116, with bits 5 and 3 taken from C.
    /// </summary>
    private static void Overlap117(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var c = emulator.C;
        var result = a - c;

        int flags = 0x02;
        flags |= c & 0x28;
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ c) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ c ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with D. The flags follow Overlap116, with bits 5 and 3 taken from D.
    /// </summary>
    private static void Overlap118(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var d = emulator.D;
        var result = a - d;

        int flags = 0x02;
        flags |= d & 0x28;
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ d) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ d ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with E. The flags follow Overlap116, with bits 5 and 3 taken from E.
    /// </summary>
    private static void Overlap119(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var e = emulator.E;
        var result = a - e;

        int flags = 0x02;
        flags |= e & 0x28;
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ e) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ e ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with H. The flags follow Overlap116, with bits 5 and 3 taken from H.
    /// </summary>
    private static void Overlap120(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var h = emulator.H;
        var result = a - h;

        int flags = 0x02;
        flags |= h & 0x28;
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ h) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ h ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with L. The flags follow Overlap116, with bits 5 and 3 taken from L.
    /// </summary>
    private static void Overlap121(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var l = emulator.L;
        var result = a - l;

        int flags = 0x02;
        flags |= l & 0x28;
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ l) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ l ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with itself, so the difference is always 0. Z and N are set, and bits 5 and 3 are
    /// copied from A.
    /// </summary>
    private static void Overlap122(Z80StepEmulator emulator)
    {
        var a = emulator.A;
        var a2 = emulator.A;
        var result = a - a2;

        int flags = 0x02;
        flags |= a2 & 0x28;
        flags |= result & 0x80;
        flags |= (result >> 8) & 0x01;
        flags |= ((a ^ a2) & (result ^ a) & 0x80) >> 5;
        flags |= (a ^ a2 ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(result == 0) << 6;

        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Swaps BC, DE and HL with their Shadow_ counterparts, each pair through a temporary. A and F
    /// are untouched, so Q is cleared instead of mirroring F.
    /// </summary>
    private static void Overlap123(Z80StepEmulator emulator)
    {
        var sh_bc = emulator.Shadow_BC;
        emulator.Shadow_BC = emulator.BC;
        emulator.BC = sh_bc;

        var sh_de = emulator.Shadow_DE;
        emulator.Shadow_DE = emulator.DE;
        emulator.DE = sh_de;

        var sh_hl = emulator.Shadow_HL;
        emulator.Shadow_HL = emulator.HL;
        emulator.HL = sh_hl;

        emulator.Q = 0;
    }

    /// <summary>
    /// Loads PC from HL, so execution continues at the address HL holds. No flags change, and Q is
    /// cleared.
    /// </summary>
    private static void Overlap124(Z80StepEmulator emulator)
    {
        emulator.PC = emulator.HL;
        emulator.Q = 0;
    }

    /// <summary>
    /// Swaps DE and HL through a temporary. No flags change, and Q is cleared.
    /// </summary>
    private static void Overlap125(Z80StepEmulator emulator)
    {
        var tmp = emulator.DE;
        emulator.DE = emulator.HL;
        emulator.HL = tmp;
        emulator.Q = 0;
    }

    /// <summary>
    /// Clears both iff1 and iff2. F is not touched, and Q is cleared.
    /// </summary>
    private static void Overlap126(Z80StepEmulator emulator)
    {
        emulator.iff1 = false;
        emulator.iff2 = false;
        emulator.Q = 0;
    }

    /// <summary>
    /// Rotates B left circularly: old bit 7 moves to bit 0 and also becomes the carry. For example,
    /// B=0x81 becomes 0x03, with C set and P/V set for two bits, while H and N are clear.
    /// </summary>
    private static void Overlap127(Z80StepEmulator emulator)
    {
        // Resets opcodeStepTable to OpcodeStepTableNoPrefix. The rotate handlers do this, while
        // the arithmetic handlers above leave the table alone.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // t keeps the value before the rotate, because the carry must come from the old bit 7
        // after B has been overwritten.
        byte t = emulator.B;
        // The left shift can move bit 7 into bit 8, which the byte cast drops. The right shift by
        // 7 brings the old bit 7 down to bit 0.
        emulator.B = (byte)(emulator.B << 1 | emulator.B >> 7);
        int flags = emulator.B & 0xa8;
        flags |= (t >> 7) & 0x01;
        flags |= (~BitOperations.PopCount((uint)emulator.B) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates C left circularly. The table reset and flags follow Overlap127.
    /// </summary>
    private static void Overlap128(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.C;
        emulator.C = (byte)(emulator.C << 1 | emulator.C >> 7);
        int flags = emulator.C & 0xa8;
        flags |= (t >> 7) & 0x01;
        flags |= (~BitOperations.PopCount((uint)emulator.C) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates D left circularly. The table reset and flags follow Overlap127.
    /// </summary>
    private static void Overlap129(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.D;
        emulator.D = (byte)(emulator.D << 1 | emulator.D >> 7);
        int flags = emulator.D & 0xa8;
        flags |= (t >> 7) & 0x01;
        flags |= (~BitOperations.PopCount((uint)emulator.D) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates E left circularly. The table reset and flags follow Overlap127.
    /// </summary>
    private static void Overlap130(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.E;
        emulator.E = (byte)(emulator.E << 1 | emulator.E >> 7);
        int flags = emulator.E & 0xa8;
        flags |= (t >> 7) & 0x01;
        flags |= (~BitOperations.PopCount((uint)emulator.E) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates H left circularly. The table reset and flags follow Overlap127.
    /// </summary>
    private static void Overlap131(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.H;
        emulator.H = (byte)(emulator.H << 1 | emulator.H >> 7);
        int flags = emulator.H & 0xa8;
        flags |= (t >> 7) & 0x01;
        flags |= (~BitOperations.PopCount((uint)emulator.H) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates L left circularly. The table reset and flags follow Overlap127; for example, L=0x00
    /// stays zero, setting Z and P/V and clearing carry.
    /// </summary>
    private static void Overlap132(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.L;
        emulator.L = (byte)(emulator.L << 1 | emulator.L >> 7);
        int flags = emulator.L & 0xa8;
        flags |= (t >> 7) & 0x01;
        flags |= (~BitOperations.PopCount((uint)emulator.L) & 0x01) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }
}
