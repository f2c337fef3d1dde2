/*
 * Implements single-bit register tests and bit-0 clears as static step handlers that take the
 * emulator and change its fields in place. Each test handler reads one bit of B, C, D, E, H, L or
 * A. It rebuilds F from scratch and copies the new F into Q. Each clear handler masks bit 0 out of
 * one register, leaves F alone and sets Q to 0. Every handler first points opcodeStepTable back at
 * OpcodeStepTableNoPrefix, so the next fetched byte is decoded through the unprefixed table.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Emulates a Z80 CPU.
/// </summary>
public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Tests bit 0 of E and rebuilds F from the result, keeping only bit 0 of the old F.
    /// </summary>
    private static void Overlap186(Z80StepEmulator emulator)
    {
        // Restores the unprefixed decode table before anything else, so the next fetched byte is
        // decoded as an unprefixed opcode whatever table routed control here.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // t is either 0 or the tested bit's own value (here 1), not a 0/1 boolean. That matters
        // below, since t & 128 can only be nonzero when the mask is 128.
        int t = emulator.E & 1;
        // u starts with bit 4 set, so that bit is 1 after every bit test regardless of register or
        // bit. In the Z80 flag layout this is the half-carry flag H.
        int u = 16;
        // Mask 40 copies bits 3 and 5 of the tested register into F unchanged, independent of
        // which bit is being tested.
        u |= emulator.E & 40;
        // With mask 1, t is 0 or 1, so this adds nothing here; bit 7 of F is set only by the
        // mask-128 variants.
        u |= t & 128;
        // Bit 0 of the old F (the Z80 carry) is the only old bit carried over; u was built from
        // scratch, so bit 1 always ends up 0 and the other old flag bits are discarded.
        u |= emulator.F & 1;
        // Unsafe.BitCast turns the bool into 0 or 1 without a branch; shifted left by 2 it sets
        // bit 2 when the tested bit is clear.
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        // Bit 6 mirrors bit 2: both are set together when the tested bit is 0, and both stay clear
        // otherwise.
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        // Worked example: E = 42 and old F = 1 give t = 0 and u = 16 | 40 | 1 | 4 | 64 = 125. With
        // E = 43, t = 1, so F = 16 | 40 | 1 = 57.
        emulator.F = (byte)u;
        // Q receives the same value as F after this flag-producing step; the bit-clear steps at
        // the end set Q to 0 instead.
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-0 test on H. H = 1 gives t = 1, so bits 2 and 6 stay clear and F becomes 16 plus the old
    /// bit 0, i.e. 16 or 17.
    /// </summary>
    private static void Overlap187(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 1;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-0 test on L. L = 0 yields u = 16 | 4 | 64 = 84, plus the old bit 0 of F.
    /// </summary>
    private static void Overlap188(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 1;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-0 test on A. Bits 3 and 5 come from A itself, so A = 8 sets bit 3 of F even though bit 0
    /// is what is tested.
    /// </summary>
    private static void Overlap189(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 1;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 1 (mask 2) of B, so t is 0 or 2. Example: B = 3 gives t = 2, and F becomes 16 plus
    /// the old bit 0.
    /// </summary>
    private static void Overlap190(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.B & 2;
        int u = 16;
        u |= emulator.B & 40;
        // For mask 2, t & 128 is always 0, so bit 7 of F stays clear.
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-1 test on C. C = 0 sets bits 2 and 6, giving F = 84 plus the old bit 0.
    /// </summary>
    private static void Overlap191(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.C & 2;
        int u = 16;
        u |= emulator.C & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-1 test on D. F is assembled by the same rules as the bit-0 tests; only the mask applied
    /// to t differs.
    /// </summary>
    private static void Overlap192(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.D & 2;
        int u = 16;
        u |= emulator.D & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-1 test on E. E = 40 has bit 1 clear, so F = 16 | 40 | 4 | 64 = 124 plus the old bit 0.
    /// </summary>
    private static void Overlap193(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.E & 2;
        int u = 16;
        u |= emulator.E & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-1 test on H. H = 2 leaves bits 2 and 6 of F clear; H = 0 sets both.
    /// </summary>
    private static void Overlap194(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 2;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-1 test on L. Old F bits other than bit 0 are dropped, whatever they were.
    /// </summary>
    private static void Overlap195(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 2;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-1 test on A. A itself is not written; only F, Q and the step table change.
    /// </summary>
    private static void Overlap196(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 2;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 2 (mask 4) of B. The tested bit reaches F only through the zero check: B = 4 gives
    /// F = 16 plus the old bit 0, and B = 0 adds 4 and 64.
    /// </summary>
    private static void Overlap197(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.B & 4;
        int u = 16;
        u |= emulator.B & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-2 test on C. C = 44 (32 + 8 + 4) gives t = 4 and F = 16 | 40 = 56, or 57 when the old
    /// bit 0 was set.
    /// </summary>
    private static void Overlap198(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.C & 4;
        int u = 16;
        u |= emulator.C & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-2 test on D. The handler returns nothing and reports its result solely through F and Q.
    /// </summary>
    private static void Overlap199(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.D & 4;
        int u = 16;
        u |= emulator.D & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-2 test on E. E &amp; 40 still supplies bits 3 and 5 of F, so the tested bit does not
    /// affect them.
    /// </summary>
    private static void Overlap200(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.E & 4;
        int u = 16;
        u |= emulator.E & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-2 test on H. H = 255 gives F = 16 | 40 = 56 plus the old bit 0, with bits 2 and 6 clear.
    /// </summary>
    private static void Overlap201(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 4;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-2 test on L. Bits 2 and 6 of F are set only when L &amp; 4 is 0.
    /// </summary>
    private static void Overlap202(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 4;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-2 test on A. A = 0 gives F = 84 plus the old bit 0.
    /// </summary>
    private static void Overlap203(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 4;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 3 (mask 8) of B. Bit 3 also lies inside mask 40, so when it is set it shows in F
    /// as bit 3 with bits 2 and 6 clear: B = 8 gives F = 24 plus the old bit 0.
    /// </summary>
    private static void Overlap204(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.B & 8;
        int u = 16;
        u |= emulator.B & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-3 test on C. C = 0 gives F = 84 plus the old bit 0; C = 8 gives 24.
    /// </summary>
    private static void Overlap205(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.C & 8;
        int u = 16;
        u |= emulator.C & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-3 test on D. Bit 3 of F always equals the tested bit here, while bits 2 and 6 are its
    /// inverse.
    /// </summary>
    private static void Overlap206(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.D & 8;
        int u = 16;
        u |= emulator.D & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-3 test on E. E = 32 has bit 3 clear, so F = 16 | 32 | 4 | 64 = 116 plus the old bit 0.
    /// </summary>
    private static void Overlap207(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.E & 8;
        int u = 16;
        u |= emulator.E & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-3 test on H, with F rebuilt by the same steps as the other tests.
    /// </summary>
    private static void Overlap208(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 8;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-3 test on L. The old F contributes only its bit 0.
    /// </summary>
    private static void Overlap209(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 8;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-3 test on A. A is read twice, once for the test and once for bits 3 and 5, and never
    /// written.
    /// </summary>
    private static void Overlap210(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 8;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 4 (mask 16) of B. Bit 4 of F is already 1 from the start value, so it does not
    /// carry the tested bit; the result shows only in bits 2 and 6.
    /// </summary>
    private static void Overlap211(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.B & 16;
        int u = 16;
        u |= emulator.B & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-4 test on C. C = 16 gives F = 16 plus the old bit 0; C = 0 gives 84 plus the old bit 0.
    /// </summary>
    private static void Overlap212(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.C & 16;
        int u = 16;
        u |= emulator.C & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-4 test on D. t &amp; 128 is 0 for mask 16, so bit 7 of F stays clear.
    /// </summary>
    private static void Overlap213(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.D & 16;
        int u = 16;
        u |= emulator.D & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-4 test on E. Bits 3 and 5 of F follow E regardless of the tested bit.
    /// </summary>
    private static void Overlap214(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.E & 16;
        int u = 16;
        u |= emulator.E & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-4 test on H. Bits 2 and 6 of F are set only when H &amp; 16 is 0.
    /// </summary>
    private static void Overlap215(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 16;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-4 test on L, storing the new F in both F and Q.
    /// </summary>
    private static void Overlap216(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 16;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-4 test on A. A = 56 (32 + 16 + 8) gives t = 16 and F = 16 | 40 = 56 plus the old bit 0.
    /// </summary>
    private static void Overlap217(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 16;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 5 (mask 32) of B. Bit 5 is also copied by mask 40, so B = 32 gives F = 48 plus the
    /// old bit 0, with bits 2 and 6 clear.
    /// </summary>
    private static void Overlap218(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.B & 32;
        int u = 16;
        u |= emulator.B & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-5 test on C. C = 0 gives F = 84 plus the old bit 0.
    /// </summary>
    private static void Overlap219(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.C & 32;
        int u = 16;
        u |= emulator.C & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-5 test on D. Bit 5 of F always equals the tested bit here.
    /// </summary>
    private static void Overlap220(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.D & 32;
        int u = 16;
        u |= emulator.D & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-5 test on E. E = 8 has bit 5 clear, so F = 16 | 8 | 4 | 64 = 92 plus the old bit 0.
    /// </summary>
    private static void Overlap221(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.E & 32;
        int u = 16;
        u |= emulator.E & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-5 test on H. Only the old bit 0 of F survives.
    /// </summary>
    private static void Overlap222(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 32;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-5 test on L. Bits 2 and 6 of F are set only when L &amp; 32 is 0.
    /// </summary>
    private static void Overlap223(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 32;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-5 test on A. A is left unchanged.
    /// </summary>
    private static void Overlap224(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 32;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 6 (mask 64) of B. The tested bit is not copied into F, so B = 64 gives F = 16 plus
    /// the old bit 0.
    /// </summary>
    private static void Overlap225(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.B & 64;
        int u = 16;
        u |= emulator.B & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-6 test on C. C = 0 sets bits 2 and 6 of F, giving 84 plus the old bit 0.
    /// </summary>
    private static void Overlap226(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.C & 64;
        int u = 16;
        u |= emulator.C & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-6 test on D. t &amp; 128 is 0 for mask 64, so bit 7 of F stays clear.
    /// </summary>
    private static void Overlap227(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.D & 64;
        int u = 16;
        u |= emulator.D & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-6 test on E. Bits 3 and 5 of F still come from E.
    /// </summary>
    private static void Overlap228(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.E & 64;
        int u = 16;
        u |= emulator.E & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-6 test on H. Bits 2 and 6 of F are set only when H &amp; 64 is 0.
    /// </summary>
    private static void Overlap229(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 64;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-6 test on L, using the same flag assembly as the other tests.
    /// </summary>
    private static void Overlap230(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 64;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-6 test on A. A = 191 has only bit 6 clear, giving F = 16 | 40 | 4 | 64 = 124 plus the
    /// old bit 0.
    /// </summary>
    private static void Overlap231(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 64;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 7 (mask 128) of B, the only mask for which t &amp; 128 can be nonzero. B = 200
    /// gives t = 128 and F = 16 | 8 | 128 = 152 plus the old bit 0.
    /// </summary>
    private static void Overlap232(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.B & 128;
        int u = 16;
        u |= emulator.B & 40;
        // Here bit 7 of F copies bit 7 of B; bits 2 and 6 are its inverse.
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-7 test on C. C = 128 gives F = 144 plus the old bit 0.
    /// </summary>
    private static void Overlap233(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.C & 128;
        int u = 16;
        u |= emulator.C & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-7 test on D. D = 127 gives t = 0, so F = 16 | 40 | 4 | 64 = 124 plus the old bit 0.
    /// </summary>
    private static void Overlap234(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.D & 128;
        int u = 16;
        u |= emulator.D & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-7 test on E. Bit 7 of F is set only when bit 7 of E is set.
    /// </summary>
    private static void Overlap235(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.E & 128;
        int u = 16;
        u |= emulator.E & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-7 test on H. H = 0 gives F = 84 plus the old bit 0.
    /// </summary>
    private static void Overlap236(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.H & 128;
        int u = 16;
        u |= emulator.H & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-7 test on L, with bit 7 of F taken from L through t.
    /// </summary>
    private static void Overlap237(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.L & 128;
        int u = 16;
        u |= emulator.L & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit-7 test on A. A = 255 gives F = 16 | 40 | 128 = 184 plus the old bit 0.
    /// </summary>
    private static void Overlap238(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 128;
        int u = 16;
        u |= emulator.A & 40;
        u |= t & 128;
        u |= emulator.F & 1;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 2;
        u |= Unsafe.BitCast<bool, byte>(t == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Clears bit 0 of B with mask 254 and leaves F untouched. B = 255 becomes 254; B = 0 stays 0.
    /// </summary>
    private static void Overlap239(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B &= 254;
        // Q is set to 0 rather than to F, because F is not written in this step.
        emulator.Q = 0;
    }

    /// <summary>
    /// Clears bit 0 of C. C = 1 becomes 0; other bits of C are kept.
    /// </summary>
    private static void Overlap240(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 254;
        emulator.Q = 0;
    }

    /// <summary>
    /// Clears bit 0 of D, leaving F as it was and zeroing Q.
    /// </summary>
    private static void Overlap241(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 254;
        emulator.Q = 0;
    }

    /// <summary>
    /// Clears bit 0 of E. E = 43 becomes 42.
    /// </summary>
    private static void Overlap242(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 254;
        emulator.Q = 0;
    }

    /// <summary>
    /// Clears bit 0 of H. An even H is left unchanged; F is not written and Q becomes 0.
    /// </summary>
    private static void Overlap243(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 254;
        emulator.Q = 0;
    }
}
