/*
 * Implements Z80 register rotate, shift and bit-0 test instructions as static step handlers, each
 * taking the emulator and changing its registers in place. Every handler first points
 * opcodeStepTable back at OpcodeStepTableNoPrefix, so the next byte is decoded without a prefix.
 * It then computes the new register value, rebuilds F from scratch and copies F into Q. The rotate
 * and shift handlers share one flag recipe: carry comes from the bit shifted out, bits 7, 5 and 3
 * are copied from the result, parity is set on an even count of one bits, zero is set on a zero
 * result, and bits 4 and 1 are cleared. The last three handlers only read a register and change F.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Rotates A left by one, with bit 7 wrapping into both bit 0 and carry, in the Z80 RLC form.
    /// Example: A=0x81 gives (0x102|0x01) cast to 0x03 with carry 1. Parity is set because 0x03 has
    /// two one bits, so F=0x05.
    /// </summary>
    private static void Overlap133(Z80StepEmulator emulator)
    {
        // This is done before any flag work, so dispatch leaves the prefixed table whatever the
        // result; every handler below starts the same way.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The old value is kept because carry must come from bit 7 before the rotate overwrites
        // it.
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A << 1) | (emulator.A >> 7));
        // 168 is 0xA8, so bits 7, 5 and 3 of the result go straight into F; bits 4 and 1 stay
        // clear because temp9 starts from this mask alone.
        var temp9 = emulator.A & 168;
        temp9 |= ((oldA >> 7) & 1);
        // The inverted low bit of PopCount is 1 exactly when the count is even, and it lands in
        // bit 2 as parity: 0x03 has two bits and sets it, while 0x01 does not.
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        // BitCast turns the comparison into 0 or 1, which is shifted to bit 6 as the zero flag
        // without a branch.
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        // F is replaced outright, so no earlier flag survives this instruction.
        emulator.F = (byte)temp9;
        // Q keeps a copy of the F this instruction produced; it is written after F so the two
        // match.
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates B right by one, with bit 0 wrapping into both bit 7 and carry (RRC B). Example:
    /// B=0x01 gives 0x80 with carry 1, and the sign is copied. One set bit leaves parity clear, so
    /// F=0x81.
    /// </summary>
    private static void Overlap134(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldB = emulator.B;
        // The byte cast drops everything B << 7 pushes above bit 7, leaving only the old bit 0 in
        // position 7.
        emulator.B = (byte)((emulator.B >> 1) | (emulator.B << 7));
        // Carry is read from the old value's bit 0, which the rotate has already moved into bit 7
        // of B.
        var temp9 = (oldB & 1);
        temp9 |= emulator.B & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same right rotate as the B handler, applied to C. Example: C=0xFF stays 0xFF, gives carry 1,
    /// sets bits 7, 5 and 3, and has eight bits so parity is set, so F=0xAD.
    /// </summary>
    private static void Overlap135(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldC = emulator.C;
        emulator.C = (byte)((emulator.C >> 1) | (emulator.C << 7));
        var temp9 = (oldC & 1);
        temp9 |= emulator.C & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate of D. Example: D=0x00 stays 0 with carry 0; zero and parity are both set, so
    /// F=0x44.
    /// </summary>
    private static void Overlap136(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldD = emulator.D;
        emulator.D = (byte)((emulator.D >> 1) | (emulator.D << 7));
        var temp9 = (oldD & 1);
        temp9 |= emulator.D & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate of E. Example: E=0x02 becomes 0x01 with carry 0; it has one set bit and no
    /// copied bits, so F=0x00.
    /// </summary>
    private static void Overlap137(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldE = emulator.E;
        emulator.E = (byte)((emulator.E >> 1) | (emulator.E << 7));
        var temp9 = (oldE & 1);
        temp9 |= emulator.E & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate of H. Example: H=0x10 becomes 0x08, and bit 3 of the result is copied, so
    /// F=0x08.
    /// </summary>
    private static void Overlap138(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldH = emulator.H;
        emulator.H = (byte)((emulator.H >> 1) | (emulator.H << 7));
        var temp9 = (oldH & 1);
        temp9 |= emulator.H & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate of L. Example: L=0x21 becomes 0x90 with carry 1; the sign is set and two set
    /// bits give parity, so F=0x85.
    /// </summary>
    private static void Overlap139(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldL = emulator.L;
        emulator.L = (byte)((emulator.L >> 1) | (emulator.L << 7));
        var temp9 = (oldL & 1);
        temp9 |= emulator.L & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate of A. A gets the same full flag rebuild, parity and zero included, as the other
    /// registers in this group.
    /// </summary>
    private static void Overlap140(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) | (emulator.A << 7));
        var temp9 = (oldA & 1);
        temp9 |= emulator.A & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates B left through carry (RL B): the carry in F bit 0 enters bit 0, and old bit 7
    /// becomes the new carry. Example: B=0x80 with carry set gives 0x01 and carry 1, so F=0x01.
    /// </summary>
    private static void Overlap141(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldB = emulator.B;
        // F is read here, before it is rebuilt below, so the bit shifted in is the carry left by
        // the previous instruction.
        emulator.B = (byte)((emulator.B << 1) | (emulator.F & 1));
        var temp9 = emulator.B & 168;
        // Carry out is the old bit 7, taken from the saved copy because B has already been
        // shifted.
        temp9 |= ((oldB >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left rotate through carry of C. Example: C=0x40 with carry clear gives 0x80 and carry 0; one
    /// set bit means no parity, so F=0x80.
    /// </summary>
    private static void Overlap142(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldC = emulator.C;
        emulator.C = (byte)((emulator.C << 1) | (emulator.F & 1));
        var temp9 = emulator.C & 168;
        temp9 |= ((oldC >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left rotate through carry of D. Example: D=0xFF with carry clear gives 0xFE and carry 1;
    /// seven set bits leave parity clear, so F=0xA9.
    /// </summary>
    private static void Overlap143(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldD = emulator.D;
        emulator.D = (byte)((emulator.D << 1) | (emulator.F & 1));
        var temp9 = emulator.D & 168;
        temp9 |= ((oldD >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left rotate through carry of E. Example: E=0x00 with carry set gives 0x01, so the zero flag
    /// stays clear because the carry moved in.
    /// </summary>
    private static void Overlap144(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldE = emulator.E;
        emulator.E = (byte)((emulator.E << 1) | (emulator.F & 1));
        var temp9 = emulator.E & 168;
        temp9 |= ((oldE >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left rotate through carry of H, with the same flag rebuild as the other registers.
    /// </summary>
    private static void Overlap145(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldH = emulator.H;
        emulator.H = (byte)((emulator.H << 1) | (emulator.F & 1));
        var temp9 = emulator.H & 168;
        temp9 |= ((oldH >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left rotate through carry of L. Example: L=0x80 with carry clear gives 0x00 and carry 1;
    /// zero and parity are set, so F=0x45.
    /// </summary>
    private static void Overlap146(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldL = emulator.L;
        emulator.L = (byte)((emulator.L << 1) | (emulator.F & 1));
        var temp9 = emulator.L & 168;
        temp9 |= ((oldL >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left rotate through carry of A, using the same steps as the register handlers above.
    /// </summary>
    private static void Overlap147(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A << 1) | (emulator.F & 1));
        var temp9 = emulator.A & 168;
        temp9 |= ((oldA >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Rotates B right through carry (RR B): the old carry goes to bit 7, and old bit 0 goes to
    /// carry. Example: B=0x01 with carry clear gives 0x00 and carry 1; zero and parity are set, so
    /// F=0x45.
    /// </summary>
    private static void Overlap148(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldB = emulator.B;
        // (F & 1) << 7 places the incoming carry at bit 7, and it is read before F is rebuilt.
        emulator.B = (byte)((emulator.B >> 1) | ((emulator.F & 1) << 7));
        var temp9 = (oldB & 1);
        temp9 |= emulator.B & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate through carry of C. Example: C=0x00 with carry set gives 0x80 and carry 0, so
    /// F=0x80.
    /// </summary>
    private static void Overlap149(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldC = emulator.C;
        emulator.C = (byte)((emulator.C >> 1) | ((emulator.F & 1) << 7));
        var temp9 = (oldC & 1);
        temp9 |= emulator.C & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate through carry of D. Example: D=0x03 with carry set gives 0x81 and carry 1; the
    /// sign and parity are set, so F=0x85.
    /// </summary>
    private static void Overlap150(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldD = emulator.D;
        emulator.D = (byte)((emulator.D >> 1) | ((emulator.F & 1) << 7));
        var temp9 = (oldD & 1);
        temp9 |= emulator.D & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate through carry of E, with the same flag rules as the B handler.
    /// </summary>
    private static void Overlap151(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldE = emulator.E;
        emulator.E = (byte)((emulator.E >> 1) | ((emulator.F & 1) << 7));
        var temp9 = (oldE & 1);
        temp9 |= emulator.E & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate through carry of H. Example: H=0x10 with carry set gives 0x88; bits 7 and 3 are
    /// copied and parity is set, so F=0x8C.
    /// </summary>
    private static void Overlap152(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldH = emulator.H;
        emulator.H = (byte)((emulator.H >> 1) | ((emulator.F & 1) << 7));
        var temp9 = (oldH & 1);
        temp9 |= emulator.H & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate through carry of L, with identical steps.
    /// </summary>
    private static void Overlap153(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldL = emulator.L;
        emulator.L = (byte)((emulator.L >> 1) | ((emulator.F & 1) << 7));
        var temp9 = (oldL & 1);
        temp9 |= emulator.L & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Right rotate through carry of A, with identical steps.
    /// </summary>
    private static void Overlap154(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) | ((emulator.F & 1) << 7));
        var temp9 = (oldA & 1);
        temp9 |= emulator.A & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Shifts B left by one with zero entering bit 0 (SLA B), and old bit 7 becomes carry. Example:
    /// B=0x80 becomes 0x00 with carry 1; zero and parity are set, so F=0x45.
    /// </summary>
    private static void Overlap155(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldB = emulator.B;
        // The compound shift casts the widened int back to byte, so the bit pushed past bit 7 is
        // dropped from B and survives only through oldB.
        emulator.B <<= 1;
        var temp9 = emulator.B & 168;
        temp9 |= ((oldB >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left shift of C. Example: C=0x41 gives 0x82 with carry 0; the sign and parity are set, so
    /// F=0x84.
    /// </summary>
    private static void Overlap156(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldC = emulator.C;
        emulator.C <<= 1;
        var temp9 = emulator.C & 168;
        temp9 |= ((oldC >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left shift of D, with the same carry and flag rules as the B handler.
    /// </summary>
    private static void Overlap157(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldD = emulator.D;
        emulator.D <<= 1;
        var temp9 = emulator.D & 168;
        temp9 |= ((oldD >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left shift of E, with the same carry and flag rules.
    /// </summary>
    private static void Overlap158(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldE = emulator.E;
        emulator.E <<= 1;
        var temp9 = emulator.E & 168;
        temp9 |= ((oldE >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left shift of H, with the same carry and flag rules.
    /// </summary>
    private static void Overlap159(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldH = emulator.H;
        emulator.H <<= 1;
        var temp9 = emulator.H & 168;
        temp9 |= ((oldH >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left shift of L, with the same carry and flag rules.
    /// </summary>
    private static void Overlap160(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldL = emulator.L;
        emulator.L <<= 1;
        var temp9 = emulator.L & 168;
        temp9 |= ((oldL >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Left shift of A. Example: A=0xC0 gives 0x80 with carry 1; one set bit means no parity, so
    /// F=0x81.
    /// </summary>
    private static void Overlap161(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A <<= 1;
        var temp9 = emulator.A & 168;
        temp9 |= ((oldA >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Arithmetic right shift of B (SRA B): bit 7 is kept so the sign survives, and old bit 0
    /// becomes carry. Example: B=0x81 gives 0xC0 with carry 1; the sign and parity are set, so
    /// F=0x85.
    /// </summary>
    private static void Overlap162(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldB = emulator.B;
        // B & 128 reads B before the assignment, so the original sign bit is copied back into bit
        // 7 after the shift.
        emulator.B = (byte)((emulator.B >> 1) | (emulator.B & 128));
        var temp9 = (oldB & 1);
        temp9 |= emulator.B & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Arithmetic right shift of C. Example: C=0x80 gives 0xC0 with carry 0, so F=0x84.
    /// </summary>
    private static void Overlap163(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldC = emulator.C;
        emulator.C = (byte)((emulator.C >> 1) | (emulator.C & 128));
        var temp9 = (oldC & 1);
        temp9 |= emulator.C & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Arithmetic right shift of D. Example: D=0x01 gives 0x00 with carry 1, so F=0x45.
    /// </summary>
    private static void Overlap164(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldD = emulator.D;
        emulator.D = (byte)((emulator.D >> 1) | (emulator.D & 128));
        var temp9 = (oldD & 1);
        temp9 |= emulator.D & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Arithmetic right shift of E. A value of 0xFF stays 0xFF and sets carry.
    /// </summary>
    private static void Overlap165(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldE = emulator.E;
        emulator.E = (byte)((emulator.E >> 1) | (emulator.E & 128));
        var temp9 = (oldE & 1);
        temp9 |= emulator.E & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Arithmetic right shift of H, with the same sign-keeping rule.
    /// </summary>
    private static void Overlap166(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldH = emulator.H;
        emulator.H = (byte)((emulator.H >> 1) | (emulator.H & 128));
        var temp9 = (oldH & 1);
        temp9 |= emulator.H & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Arithmetic right shift of L, with the same sign-keeping rule.
    /// </summary>
    private static void Overlap167(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldL = emulator.L;
        emulator.L = (byte)((emulator.L >> 1) | (emulator.L & 128));
        var temp9 = (oldL & 1);
        temp9 |= emulator.L & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Arithmetic right shift of A, with the same sign-keeping rule.
    /// </summary>
    private static void Overlap168(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) | (emulator.A & 128));
        var temp9 = (oldA & 1);
        temp9 |= emulator.A & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Shifts B left with a 1 forced into bit 0, the undocumented Z80 SLL, and old bit 7 becomes
    /// carry. Bit 0 of the result is always 1, so this group never sets the zero flag. Example:
    /// B=0x80 gives 0x01 and carry 1, so F=0x01.
    /// </summary>
    private static void Overlap169(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldB = emulator.B;
        // The | 1 is applied before the byte cast, so bit 8 from the shift is dropped while bit 0
        // is always set.
        emulator.B = (byte)((emulator.B << 1) | 1);
        var temp9 = emulator.B & 168;
        temp9 |= ((oldB >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// SLL on C. Example: C=0x00 gives 0x01 with carry 0, so F=0x00.
    /// </summary>
    private static void Overlap170(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldC = emulator.C;
        emulator.C = (byte)((emulator.C << 1) | 1);
        var temp9 = emulator.C & 168;
        temp9 |= ((oldC >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// SLL on D, with the same forced low bit.
    /// </summary>
    private static void Overlap171(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldD = emulator.D;
        emulator.D = (byte)((emulator.D << 1) | 1);
        var temp9 = emulator.D & 168;
        temp9 |= ((oldD >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// SLL on E, with the same forced low bit.
    /// </summary>
    private static void Overlap172(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldE = emulator.E;
        emulator.E = (byte)((emulator.E << 1) | 1);
        var temp9 = emulator.E & 168;
        temp9 |= ((oldE >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// SLL on H, with the same forced low bit.
    /// </summary>
    private static void Overlap173(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldH = emulator.H;
        emulator.H = (byte)((emulator.H << 1) | 1);
        var temp9 = emulator.H & 168;
        temp9 |= ((oldH >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// SLL on L, with the same forced low bit.
    /// </summary>
    private static void Overlap174(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldL = emulator.L;
        emulator.L = (byte)((emulator.L << 1) | 1);
        var temp9 = emulator.L & 168;
        temp9 |= ((oldL >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// SLL on A. Example: A=0x7F gives 0xFF with carry 0; the sign, bits 5 and 3, and parity are
    /// set, so F=0xAC.
    /// </summary>
    private static void Overlap175(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A << 1) | 1);
        var temp9 = emulator.A & 168;
        temp9 |= ((oldA >> 7) & 1);
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Logical right shift (SRL B): zero enters bit 7 and old bit 0 becomes carry, so the sign flag
    /// is always clear. Example: B=0x01 gives 0x00 with carry 1, so F=0x45.
    /// </summary>
    private static void Overlap176(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldB = emulator.B;
        // B is promoted to int before >> 1, so bit 7 of the shifted value is already zero, and the
        // 127 mask keeps it so.
        emulator.B = (byte)((emulator.B >> 1) & 127);
        var temp9 = (oldB & 1);
        temp9 |= emulator.B & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.B) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Logical right shift of C. Example: C=0x80 gives 0x40 with carry 0; one set bit means no
    /// parity, so F=0x00.
    /// </summary>
    private static void Overlap177(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldC = emulator.C;
        emulator.C = (byte)((emulator.C >> 1) & 127);
        var temp9 = (oldC & 1);
        temp9 |= emulator.C & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.C) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Logical right shift of D, with the same rules as the B handler.
    /// </summary>
    private static void Overlap178(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldD = emulator.D;
        emulator.D = (byte)((emulator.D >> 1) & 127);
        var temp9 = (oldD & 1);
        temp9 |= emulator.D & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.D) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Logical right shift of E, with the same rules.
    /// </summary>
    private static void Overlap179(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldE = emulator.E;
        emulator.E = (byte)((emulator.E >> 1) & 127);
        var temp9 = (oldE & 1);
        temp9 |= emulator.E & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.E) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Logical right shift of H, with the same rules.
    /// </summary>
    private static void Overlap180(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldH = emulator.H;
        emulator.H = (byte)((emulator.H >> 1) & 127);
        var temp9 = (oldH & 1);
        temp9 |= emulator.H & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.H) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.H == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Logical right shift of L, with the same rules.
    /// </summary>
    private static void Overlap181(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldL = emulator.L;
        emulator.L = (byte)((emulator.L >> 1) & 127);
        var temp9 = (oldL & 1);
        temp9 |= emulator.L & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.L) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.L == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Logical right shift of A. Example: A=0xFF gives 0x7F with carry 1; bits 5 and 3 are copied
    /// and seven bits leave parity clear, so F=0x29.
    /// </summary>
    private static void Overlap182(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var oldA = emulator.A;
        emulator.A = (byte)((emulator.A >> 1) & 127);
        var temp9 = (oldA & 1);
        temp9 |= emulator.A & 168;
        temp9 |= ((~BitOperations.PopCount(emulator.A) & 1) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Tests bit 0 of B without changing B, as in Z80 BIT 0,B. Zero and parity are both set when
    /// the bit is clear, half-carry is always set, and carry is kept from the old F. Example:
    /// B=0x28 with carry clear gives F=0x10|0x28|0x04|0x40=0x7C.
    /// </summary>
    private static void Overlap183(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // temp29 holds only the tested bit, so it is 0 or 1.
        var temp29 = emulator.B & 1;
        // Starting from 16 sets bit 4 in every result and leaves bit 1 clear.
        var temp9 = 16;
        // 40 is 0x28, which copies bits 5 and 3 of the whole register, not only of the tested bit.
        temp9 |= emulator.B & 40;
        // temp29 is at most 1, so this AND yields 0 and bit 7 of F stays clear when bit 0 is
        // tested.
        temp9 |= temp29 & 128;
        // Only the carry from the old F survives; every other old flag is dropped.
        temp9 |= emulator.F & 1;
        // Bits 2 and 6 come from the same test, so they are always equal after these three
        // handlers.
        temp9 |= (Unsafe.BitCast<bool, byte>(temp29 == 0) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(temp29 == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit 0 test on C. Example: C=0x01 with carry set gives F=0x10|0x01=0x11, with zero and parity
    /// clear.
    /// </summary>
    private static void Overlap184(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Only bit 0 of C decides the zero and parity flags below.
        var temp29 = emulator.C & 1;
        var temp9 = 16;
        temp9 |= emulator.C & 40;
        temp9 |= temp29 & 128;
        temp9 |= emulator.F & 1;
        temp9 |= (Unsafe.BitCast<bool, byte>(temp29 == 0) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(temp29 == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Bit 0 test on D. Example: D=0xFF with carry clear gives F=0x10|0x28=0x38.
    /// </summary>
    private static void Overlap185(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var temp29 = emulator.D & 1;
        var temp9 = 16;
        temp9 |= emulator.D & 40;
        temp9 |= temp29 & 128;
        // The carry is carried over unchanged from the previous F, as in the B and C handlers.
        temp9 |= emulator.F & 1;
        temp9 |= (Unsafe.BitCast<bool, byte>(temp29 == 0) << 2);
        temp9 |= (Unsafe.BitCast<bool, byte>(temp29 == 0) << 6);
        emulator.F = (byte)temp9;
        emulator.Q = emulator.F;
    }
}
