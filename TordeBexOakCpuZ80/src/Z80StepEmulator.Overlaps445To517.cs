/*
 * Step handlers for a batch of Z80 instructions: each static method takes the emulator, changes
 * its registers in place and returns nothing. Every handler first points opcodeStepTable back at
 * the unprefixed table. The two prefix handlers then overwrite it with the ED or FD table, so the
 * next step decodes through that table instead. Arithmetic and logic handlers build the flag byte
 * bit by bit from the operands and a wide int result, store it in F and copy it into Q. Handlers
 * that leave F alone set Q to 0, so Q only holds flags that the instruction just produced.
 */
using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Subtracts A and the carry from A itself. Both operands are A, so the operand XOR is 0 and
    /// overflow never sets; the outcome depends on carry alone. With carry clear, A=0 and F=0x42 (N
    /// and Z). With carry set, v=-1, A=0xFF and F=0xBB (S, bits 5 and 3, H, N and C).
    /// </summary>
    private static void Overlap445(Z80StepEmulator emulator)
    {
        // Restores the unprefixed table before any other work, so a table chosen by an earlier
        // prefix handler does not stay in force past this instruction.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.A;
        // The difference is kept in an int, so a borrow leaves it negative; the arithmetic shift
        // on the line below then reads bit 8 of that negative value as 1, giving the carry.
        int v = t - u - (emulator.F & 1);
        emulator.A = (byte)v;
        // Starts from 2, the N flag, which every subtraction sets.
        int w = 2;
        // 168 keeps bits 7, 5 and 3 of the result: the sign plus the two undocumented bits that
        // copy the result.
        w |= v & 168;
        w |= v >> 8 & 1;
        // Signed overflow on subtraction means the operands differ in sign and the result's sign
        // differs from the minuend. Example: 0x80 - 0x01 = 0x7F gives (0x81 & 0xFF & 0x80) >> 5 =
        // 4, the P/V bit.
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        // Half borrow: XOR of both operands and the result exposes bit 4 wherever a borrow crossed
        // out of the low nibble.
        w |= (t ^ u ^ v) & 16;
        // BitCast of the comparison yields 0 or 1, and the shift moves it to bit 6 for Z.
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        // Q mirrors the flags just written; handlers that do not touch F store 0 here instead.
        emulator.Q = emulator.F;
    }

    private static void Overlap446(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.B;
        // AND always sets H (16) and leaves N and C clear, so only S, bits 5 and 3, parity and Z
        // are added on top.
        int t = 16;
        t |= emulator.A & 168;
        // Parity: PopCount's low bit is 1 for odd counts, so its complement's low bit is 1 for
        // even counts. A=0x03 has two set bits and sets bit 2; A=0x07 has three and leaves it
        // clear.
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap447(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.C;
        int t = 16;
        t |= emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap448(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.D;
        int t = 16;
        t |= emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap449(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.E;
        int t = 16;
        t |= emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap450(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.IXH;
        int t = 16;
        t |= emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap451(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.IXL;
        int t = 16;
        t |= emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// AND of A with itself leaves A unchanged, so only the flags are recomputed, with H set as for
    /// every AND.
    /// </summary>
    private static void Overlap452(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = 16;
        t |= emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap453(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.B;
        // XOR has no fixed flag bits: H, N and C all end up 0, so t starts from the result's S, 5
        // and 3 bits alone.
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap454(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.C;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap455(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.D;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap456(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.E;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap457(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.IXH;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap458(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.IXL;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// XOR of A with itself, written as a direct clear. The result is always 0, so F always comes
    /// out as 0x44: P/V for the even count of zero set bits, plus Z.
    /// </summary>
    private static void Overlap459(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = 0;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap460(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.B;
        // OR uses the same flag rule as XOR: H, N and C are clear, and everything else is taken
        // from the result.
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap461(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.C;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap462(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.D;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap463(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.E;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap464(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.IXH;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    private static void Overlap465(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.IXL;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// OR of A with itself leaves A as is and only rebuilds F. This clears carry and H while
    /// reporting S, Z and the parity of A.
    /// </summary>
    private static void Overlap466(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        int t = emulator.A & 168;
        t |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        t |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with B by subtracting without storing the result; A is never written here.
    /// </summary>
    private static void Overlap467(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.B;
        int v = t - u;
        int w = 2;
        // Unlike subtraction, bits 5 and 3 come from the operand (40 masks just those two bits),
        // while the sign bit on the next line comes from the difference.
        w |= u & 40;
        w |= v & 128;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        // Z tests the int difference directly, which is 0 only when A equals the operand. A is not
        // reassigned here, so it cannot be used for this test.
        w |= Unsafe.BitCast<bool, byte>(v == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap468(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.C;
        int v = t - u;
        int w = 2;
        w |= u & 40;
        w |= v & 128;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(v == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap469(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.D;
        int v = t - u;
        int w = 2;
        w |= u & 40;
        w |= v & 128;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(v == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap470(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.E;
        int v = t - u;
        int w = 2;
        w |= u & 40;
        w |= v & 128;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(v == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap471(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IXH;
        int v = t - u;
        int w = 2;
        w |= u & 40;
        w |= v & 128;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(v == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap472(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IXL;
        int v = t - u;
        int w = 2;
        w |= u & 40;
        w |= v & 128;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(v == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Compares A with itself: v is always 0, so F is 0x42 plus bits 5 and 3 of A. For example,
    /// A=0x28 gives F=0x6A.
    /// </summary>
    private static void Overlap473(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.A;
        int v = t - u;
        int w = 2;
        w |= u & 40;
        w |= v & 128;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(v == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Swaps BC, DE and HL with their shadow pairs through one temporary. Each exchange reads the
    /// shadow into t before overwriting it, so reordering these assignments would lose one side of
    /// a swap. No flags change, hence Q is 0.
    /// </summary>
    private static void Overlap474(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort t = emulator.Shadow_BC;
        emulator.Shadow_BC = emulator.BC;
        emulator.BC = t;
        t = emulator.Shadow_DE;
        emulator.Shadow_DE = emulator.DE;
        emulator.DE = t;
        t = emulator.Shadow_HL;
        emulator.Shadow_HL = emulator.HL;
        emulator.HL = t;
        emulator.Q = 0;
    }

    /// <summary>
    /// Loads PC straight from IX, jumping to the address held in the register, with no flag change.
    /// </summary>
    private static void Overlap475(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.PC = emulator.IX;
        emulator.Q = 0;
    }

    private static void Overlap476(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Exchanges DE and HL through a temporary; F is untouched.
        ushort t = emulator.DE;
        emulator.DE = emulator.HL;
        emulator.HL = t;
        emulator.Q = 0;
    }

    /// <summary>
    /// Prefix handler: the second assignment replaces the first, so after this step the next opcode
    /// byte is looked up in the ED table.
    /// </summary>
    private static void Overlap477(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.opcodeStepTable = OpcodeStepTablePrefixED;
        emulator.Q = 0;
    }

    /// <summary>
    /// Clears both interrupt flip-flops together, so neither keeps an enabled state.
    /// </summary>
    private static void Overlap478(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.iff1 = false;
        emulator.iff2 = false;
        emulator.Q = 0;
    }

    /// <summary>
    /// Same prefix pattern as the ED handler, leaving the FD table selected for the next opcode
    /// byte.
    /// </summary>
    private static void Overlap479(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.opcodeStepTable = OpcodeStepTablePrefixFD;
        emulator.Q = 0;
    }

    /// <summary>
    /// Negates A as 0 - A. The flags follow from the single input: carry whenever the result is
    /// nonzero, P/V only when the result is 0x80 (only 0x80 negates to itself), N always, and H
    /// when bit 4 differs between input and result. Example: A=0x01 gives A=0xFF and F=0xBB.
    /// </summary>
    private static void Overlap480(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        emulator.A = (byte)(0 - t);
        int u = 2;
        u |= emulator.A & 168;
        u |= Unsafe.BitCast<bool, byte>(emulator.A != 0);
        u |= Unsafe.BitCast<bool, byte>(emulator.A == 128) << 2;
        // A borrow out of the low nibble shows as a change in bit 4. Example: t=0x10 gives A=0xF0,
        // and 0x10 ^ 0xF0 = 0xE0 has bit 4 clear, so H stays 0.
        u |= Unsafe.BitCast<bool, byte>(((t ^ emulator.A) & 16) != 0) << 4;
        u |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)u;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Sets the interrupt mode field to 0; the next two handlers set it to 1 and 2 in the same way.
    /// </summary>
    private static void Overlap481(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.im = 0;
        emulator.Q = 0;
    }

    private static void Overlap482(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.im = 1;
        emulator.Q = 0;
    }

    private static void Overlap483(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.im = 2;
        emulator.Q = 0;
    }

    /// <summary>
    /// Increments IYH as a byte, so 0xFF wraps to 0x00. Carry is copied from the old F so it
    /// survives, and N is cleared. The rest is read off the new value: P/V when it became 0x80
    /// (from 0x7F), H when the low nibble wrapped to 0, Z when it wrapped from 0xFF.
    /// </summary>
    private static void Overlap484(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH++;
        int t = emulator.IYH & 40;
        t |= emulator.F & 1;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYH == 128) << 2;
        t |= Unsafe.BitCast<bool, byte>((emulator.IYH & 15) == 0) << 4;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYH == 0) << 6;
        // Bit 7 is added separately because the 40 mask above covers only bits 5 and 3.
        t |= emulator.IYH & 128;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Decrement: N is set and P/V marks 0x80 becoming 0x7F. H marks a borrow into the low nibble,
    /// seen as a low nibble of 15 after the step, as in 0x10 becoming 0x0F.
    /// </summary>
    private static void Overlap485(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH--;
        int t = 2;
        t |= emulator.IYH & 40;
        t |= emulator.F & 1;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYH == 127) << 2;
        t |= Unsafe.BitCast<bool, byte>((emulator.IYH & 15) == 15) << 4;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYH == 0) << 6;
        t |= emulator.IYH & 128;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same flag recipe as the IYH increment, applied to IYL.
    /// </summary>
    private static void Overlap486(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL++;
        int t = emulator.IYL & 40;
        t |= emulator.F & 1;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYL == 128) << 2;
        t |= Unsafe.BitCast<bool, byte>((emulator.IYL & 15) == 0) << 4;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYL == 0) << 6;
        t |= emulator.IYL & 128;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Same decrement flag recipe as for IYH, applied to IYL.
    /// </summary>
    private static void Overlap487(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL--;
        int t = 2;
        t |= emulator.IYL & 40;
        t |= emulator.F & 1;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYL == 127) << 2;
        t |= Unsafe.BitCast<bool, byte>((emulator.IYL & 15) == 15) << 4;
        t |= Unsafe.BitCast<bool, byte>(emulator.IYL == 0) << 6;
        t |= emulator.IYL & 128;
        emulator.F = (byte)t;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Copies IYH into B. Register-to-register loads change no flags, so each of these copy
    /// handlers sets Q to 0.
    /// </summary>
    private static void Overlap488(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.IYH;
        emulator.Q = 0;
    }

    private static void Overlap489(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.IYL;
        emulator.Q = 0;
    }

    private static void Overlap490(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.IYH;
        emulator.Q = 0;
    }

    private static void Overlap491(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.IYL;
        emulator.Q = 0;
    }

    private static void Overlap492(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.IYH;
        emulator.Q = 0;
    }

    private static void Overlap493(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.IYL;
        emulator.Q = 0;
    }

    private static void Overlap494(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.IYH;
        emulator.Q = 0;
    }

    private static void Overlap495(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.IYL;
        emulator.Q = 0;
    }

    private static void Overlap496(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap497(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap498(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap499(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.E;
        emulator.Q = 0;
    }

    /// <summary>
    /// Copies between the two halves of IY; IYL itself is unchanged.
    /// </summary>
    private static void Overlap500(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.IYL;
        emulator.Q = 0;
    }

    private static void Overlap501(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.A;
        emulator.Q = 0;
    }

    private static void Overlap502(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.B;
        emulator.Q = 0;
    }

    private static void Overlap503(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.C;
        emulator.Q = 0;
    }

    private static void Overlap504(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.D;
        emulator.Q = 0;
    }

    private static void Overlap505(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.E;
        emulator.Q = 0;
    }

    private static void Overlap506(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.IYH;
        emulator.Q = 0;
    }

    private static void Overlap507(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.A;
        emulator.Q = 0;
    }

    private static void Overlap508(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.IYH;
        emulator.Q = 0;
    }

    private static void Overlap509(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.IYL;
        emulator.Q = 0;
    }

    /// <summary>
    /// Adds IYH to A. v holds the 9-bit sum, so bit 8 is the carry and only the low byte is stored
    /// into A. Example: 0x80 + 0x80 = 0x100 leaves A=0 and sets C, P/V and Z in F.
    /// </summary>
    private static void Overlap510(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYH;
        int v = t + u;
        emulator.A = (byte)v;
        int w = v & 168;
        w |= v >> 8 & 1;
        // Addition overflows when the result's sign differs from both operands. Example: 0x7F +
        // 0x01 = 0x80 gives (0xFF & 0x81 & 0x80) >> 5 = 4.
        w |= ((v ^ t) & (v ^ u) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        // Z tests the truncated A, not v, so a sum of exactly 0x100 counts as zero.
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap511(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYL;
        int v = t + u;
        emulator.A = (byte)v;
        int w = v & 168;
        w |= v >> 8 & 1;
        w |= ((v ^ t) & (v ^ u) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Add with carry: the old carry joins the sum here, before F is overwritten below. The flag
    /// formulas match plain addition because they only use t, u and the total.
    /// </summary>
    private static void Overlap512(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYH;
        int v = t + u + (emulator.F & 1);
        emulator.A = (byte)v;
        int w = v & 168;
        w |= v >> 8 & 1;
        w |= ((v ^ t) & (v ^ u) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap513(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYL;
        int v = t + u + (emulator.F & 1);
        emulator.A = (byte)v;
        int w = v & 168;
        w |= v >> 8 & 1;
        w |= ((v ^ t) & (v ^ u) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtracts IYH from A and keeps the low byte in A. Flags are built as for the other
    /// subtractions, with N preset.
    /// </summary>
    private static void Overlap514(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYH;
        int v = t - u;
        emulator.A = (byte)v;
        int w = 2;
        w |= v & 168;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap515(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYL;
        int v = t - u;
        emulator.A = (byte)v;
        int w = 2;
        w |= v & 168;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    /// <summary>
    /// Subtract with borrow. Example: with A=0x00, IYH=0x00 and carry set, v=-1, so A=0xFF and
    /// F=0xBB, the same shape as the A-minus-A case with carry.
    /// </summary>
    private static void Overlap516(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYH;
        int v = t - u - (emulator.F & 1);
        emulator.A = (byte)v;
        int w = 2;
        w |= v & 168;
        w |= v >> 8 & 1;
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }

    private static void Overlap517(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte t = emulator.A;
        byte u = emulator.IYL;
        int v = t - u - (emulator.F & 1);
        emulator.A = (byte)v;
        int w = 2;
        w |= v & 168;
        w |= v >> 8 & 1;
        // Overflow uses the total including the borrow. Example: 0x80 - 0x7F - 1 = 0x00 sets P/V,
        // since (0xFF & 0x80 & 0x80) >> 5 = 4.
        w |= ((t ^ u) & (v ^ t) & 128) >> 5;
        w |= (t ^ u ^ v) & 16;
        w |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)w;
        emulator.Q = emulator.F;
    }
}
