/*
 * Implements Z80-style bit operations on the operand byte held in the emulator's data field:
 * rotate left or right through F bit 0, arithmetic and logical shifts, a left shift that fills bit
 * 0 with one, bit tests and bit resets. Each static handler changes data and copies the result
 * into one of B, C, D, E, H, L or A, except the tests, which change only F. Rotates and shifts
 * rebuild F from zero: bit 0 is the bit shifted out, bits 7, 5 and 3 come from the result, bit 2
 * marks even parity and bit 6 a zero result. Resets leave F unchanged. In the rotate-through-carry
 * handlers, the old F bit 0 must be read before F is overwritten.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Rotates data left through F bit 0 and stores the result in both data and C. Example: data
    /// 0x85 with F bit 0 set shifts to 0x10B, and the byte cast keeps 0x0B. The carry out is 1 and
    /// 0x0B &amp; 0xA8 is 0x08. Three set bits give odd parity, so F becomes 0x09.
    /// </summary>
    private static void Step871(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The original byte is kept because its bit 7 becomes the new F bit 0 after data has been
        // overwritten.
        byte c = emulator.data;
        // F bit 0 is read here, before F is rebuilt at the end, so the incoming bit is the old
        // carry. The int shift can reach bit 8, which the byte cast discards.
        emulator.data = (byte) (emulator.data << 1 | (emulator.F & 1));
        emulator.C = emulator.data;
        // Bits 7, 5 and 3 come straight from the result. F is assembled from zero, so bits 4 and 1
        // always end up cleared.
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        // The lowest bit of the population count is 0 for an even count, so its complement sets
        // bit 2 on even parity. It is set for 0x00 (no ones) and clear for 0x0B (three ones).
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        // The bool becomes 0 or 1 without a branch and is moved to bit 6, which is set only when
        // the stored result is zero.
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate as Step871, with the result going to D. Example: data 0x00 with F bit 0 set
    /// gives 0x01, carry out 0 and one set bit, so F = 0x00.
    /// </summary>
    private static void Step872(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | (emulator.F & 1));
        emulator.D = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate into E. Example: data 0x80 with F bit 0 clear gives 0x00, carry out 1 and even
    /// parity, so F = 0x01 | 0x04 | 0x40 = 0x45.
    /// </summary>
    private static void Step873(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | (emulator.F & 1));
        emulator.E = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate into H. Example: data 0x54 with F bit 0 clear gives 0xA8 and carry out 0. Three
    /// set bits are odd parity, so F = 0xA8.
    /// </summary>
    private static void Step874(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | (emulator.F & 1));
        emulator.H = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step875(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | (emulator.F & 1));
        emulator.L = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate into A. Example: data 0xFF with F bit 0 clear gives 0xFE and carry out 1. Seven
    /// ones are odd parity, so F = 0xA8 | 0x01 = 0xA9.
    /// </summary>
    private static void Step876(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | (emulator.F & 1));
        emulator.A = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Rotates data right through F bit 0 into B: the old bit 0 becomes the new F bit 0, and the
    /// old F bit 0 enters at bit 7. Example: data 0x01 with F bit 0 clear gives 0x00 and carry out
    /// 1, a zero result with even parity, so F = 0x45.
    /// </summary>
    private static void Step877(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        // The old carry is moved into bit 7 here, before F is rebuilt below. Reading it after the
        // final assignment would feed back the new carry instead.
        emulator.data = (byte) (emulator.data >> 1 | ((emulator.F & 1) << 7));
        emulator.B = emulator.data;
        // The carry out is the original bit 0 saved in c, since the shifted data no longer holds
        // it.
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate right into C. Example: data 0x02 with F bit 0 set gives 0x81 and carry out 0.
    /// Two ones give even parity, so F = 0x80 | 0x04 = 0x84.
    /// </summary>
    private static void Step878(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | ((emulator.F & 1) << 7));
        emulator.C = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate right into D. Result bit 7, and therefore F bit 7, always equals the incoming F
    /// bit 0.
    /// </summary>
    private static void Step879(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | ((emulator.F & 1) << 7));
        emulator.D = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate right into E. Example: data 0xFF with F bit 0 clear gives 0x7F and carry out 1.
    /// 0x7F &amp; 0xA8 is 0x28 and seven ones are odd parity, so F = 0x29.
    /// </summary>
    private static void Step880(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | ((emulator.F & 1) << 7));
        emulator.E = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step881(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | ((emulator.F & 1) << 7));
        emulator.H = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step882(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | ((emulator.F & 1) << 7));
        emulator.L = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same rotate right into A. Example: data 0x10 with F bit 0 set gives 0x88 and carry out 0.
    /// Two ones are even parity, so F = 0x88 | 0x04 = 0x8C.
    /// </summary>
    private static void Step883(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | ((emulator.F & 1) << 7));
        emulator.A = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Shifts data left by one with zero entering bit 0 and stores it in B. F is set as in the
    /// rotates, with the old bit 7 as the carry out. Example: data 0xC0 becomes 0x80 with carry 1
    /// and odd parity, so F = 0x81.
    /// </summary>
    private static void Step884(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        // The compound shift on a byte converts back to byte and drops the bit shifted out of bit
        // 7; c still holds it for the carry.
        emulator.data <<= 1;
        emulator.B = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into C. Example: data 0x80 becomes 0x00 with carry 1, even parity and a zero
    /// result, so F = 0x45.
    /// </summary>
    private static void Step885(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data <<= 1;
        emulator.C = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into D. Example: data 0x01 becomes 0x02 with no carry and one set bit, so F =
    /// 0x00.
    /// </summary>
    private static void Step886(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data <<= 1;
        emulator.D = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into E. Example: data 0x7F becomes 0xFE with no carry and seven ones, so F =
    /// 0xA8.
    /// </summary>
    private static void Step887(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data <<= 1;
        emulator.E = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step888(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data <<= 1;
        emulator.H = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step889(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data <<= 1;
        emulator.L = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step890(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data <<= 1;
        emulator.A = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Shifts data right by one while keeping bit 7, so the top bit is repeated, and stores it in
    /// B; the old bit 0 becomes F bit 0. Example: data 0x81 gives 0x40 | 0x80 = 0xC0 and carry 1.
    /// Two ones give even parity, so F = 0x85.
    /// </summary>
    private static void Step891(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        // The right-hand side reads data before the assignment, so 0x80 selects the original top
        // bit. Repeated application drives values with bit 7 set toward 0xFF and the others toward
        // 0x00.
        emulator.data = (byte) (emulator.data >> 1 | (emulator.data & 0x80));
        emulator.B = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into C. Example: data 0x01 gives 0x00 with carry 1, so F = 0x45.
    /// </summary>
    private static void Step892(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | (emulator.data & 0x80));
        emulator.C = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into D. Example: data 0xFF stays 0xFF with carry 1. Eight ones give even parity,
    /// so F = 0xA8 | 0x04 | 0x01 = 0xAD.
    /// </summary>
    private static void Step893(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | (emulator.data & 0x80));
        emulator.D = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step894(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | (emulator.data & 0x80));
        emulator.E = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step895(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | (emulator.data & 0x80));
        emulator.H = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step896(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | (emulator.data & 0x80));
        emulator.L = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step897(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 | (emulator.data & 0x80));
        emulator.A = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Shifts data left by one and forces bit 0 to one, storing the result in B; the old bit 7
    /// becomes F bit 0. Example: data 0x80 gives 0x101, which the byte cast reduces to 0x01. With
    /// carry 1 and odd parity, F = 0x01.
    /// </summary>
    private static void Step898(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        // Bit 0 is always set, so the result is never zero and the zero test below never sets F
        // bit 6.
        emulator.data = (byte) (emulator.data << 1 | 1);
        emulator.B = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into C. Example: data 0x00 gives 0x01 with no carry, so F = 0x00.
    /// </summary>
    private static void Step899(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | 1);
        emulator.C = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into D. Example: data 0xFF gives 0xFF with carry 1 and even parity, so F = 0xAD.
    /// </summary>
    private static void Step900(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | 1);
        emulator.D = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step901(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | 1);
        emulator.E = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step902(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | 1);
        emulator.H = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step903(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | 1);
        emulator.L = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step904(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data << 1 | 1);
        emulator.A = emulator.data;
        int fv = emulator.data & 0xA8;
        fv |= (c >> 7) & 1;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Shifts data right by one with zero entering bit 7 and stores it in B; the old bit 0 becomes
    /// F bit 0. Example: data 0x01 gives 0x00 with carry 1, even parity and a zero result, so F =
    /// 0x45.
    /// </summary>
    private static void Step905(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        // Result bit 7 is always clear here, so F bit 7 is always clear after this shift.
        emulator.data = (byte) (emulator.data >> 1 & ~0x80);
        emulator.B = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into C. Example: data 0xFF gives 0x7F with carry 1 and seven ones, so F = 0x28 |
    /// 0x01 = 0x29.
    /// </summary>
    private static void Step906(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 & ~0x80);
        emulator.C = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same shift into D. Example: data 0x80 gives 0x40 with no carry and one set bit, so F = 0x00.
    /// </summary>
    private static void Step907(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 & ~0x80);
        emulator.D = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step908(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 & ~0x80);
        emulator.E = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step909(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 & ~0x80);
        emulator.H = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step910(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 & ~0x80);
        emulator.L = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step911(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte c = emulator.data;
        emulator.data = (byte) (emulator.data >> 1 & ~0x80);
        emulator.A = emulator.data;
        int fv = c & 1;
        fv |= emulator.data & 0xA8;
        fv |= ((~BitOperations.PopCount(emulator.data)) & 1) << 2;
        fv |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Tests bit 0 of data and writes only F; data and the registers keep their values. Example:
    /// data 0x02, W 0x00 and F 0x00 give i = 0, so F = 0x10 | 0x04 | 0x40 = 0x54.
    /// </summary>
    private static void Step912(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 1;
        // Starting from this constant always sets bit 4 and always clears bit 1.
        int fv = 0x10;
        // Decimal 40 is 0x28, so bits 5 and 3 of F are copied from W, not from data.
        fv |= emulator.W & 40;
        // i holds only the tested bit. This adds bit 7 only when the mask is 0x80, as in Step919,
        // and adds nothing for the other masks.
        fv |= i & 0x80;
        // Bit 0 is copied from the previous F, so a test leaves it unchanged.
        fv |= emulator.F & 1;
        // Bits 2 and 6 share one condition: both are set when the tested bit is 0 and both are
        // clear when it is 1.
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same test for bit 1. Example: data 0x02, W 0xFF and F 0x00 give i = 2, so F = 0x10 | 0x28 =
    /// 0x38, with bits 2 and 6 clear.
    /// </summary>
    private static void Step913(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 2;
        int fv = 0x10;
        fv |= emulator.W & 40;
        fv |= i & 0x80;
        fv |= emulator.F & 1;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step914(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 4;
        int fv = 0x10;
        fv |= emulator.W & 40;
        fv |= i & 0x80;
        fv |= emulator.F & 1;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step915(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 8;
        int fv = 0x10;
        fv |= emulator.W & 40;
        fv |= i & 0x80;
        fv |= emulator.F & 1;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Same test for bit 4. Bit 4 of F is set by the constant whether or not the tested bit is set.
    /// </summary>
    private static void Step916(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 0x10;
        int fv = 0x10;
        fv |= emulator.W & 40;
        fv |= i & 0x80;
        fv |= emulator.F & 1;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step917(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 32;
        int fv = 0x10;
        fv |= emulator.W & 40;
        fv |= i & 0x80;
        fv |= emulator.F & 1;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    private static void Step918(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 64;
        int fv = 0x10;
        fv |= emulator.W & 40;
        fv |= i & 0x80;
        fv |= emulator.F & 1;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Test for bit 7, the only one in which the tested bit also reaches F bit 7. Example: data
    /// 0x80, W 0xFF and F 0x01 give F = 0x10 | 0x28 | 0x80 | 0x01 = 0xB9.
    /// </summary>
    private static void Step919(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        int i = emulator.data & 0x80;
        int fv = 0x10;
        fv |= emulator.W & 40;
        fv |= i & 0x80;
        fv |= emulator.F & 1;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 2;
        fv |= Unsafe.BitCast<bool, byte>(i == 0) << 6;
        emulator.F = (byte) fv;
    }

    /// <summary>
    /// Clears bit 0 of data and stores the result in B, leaving F untouched. Example: 0xFF becomes
    /// 0xFE. A value whose bit 0 is already clear stays the same.
    /// </summary>
    private static void Step920(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // ~1 is the int -2, so the AND produces an int and the byte cast is required. All other
        // bits pass through unchanged.
        emulator.data = (byte) (emulator.data & ~1);
        emulator.B = emulator.data;
    }

    private static void Step921(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~1);
        emulator.C = emulator.data;
    }

    private static void Step922(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~1);
        emulator.D = emulator.data;
    }

    private static void Step923(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~1);
        emulator.E = emulator.data;
    }

    private static void Step924(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~1);
        emulator.H = emulator.data;
    }

    private static void Step925(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~1);
        emulator.L = emulator.data;
    }

    private static void Step926(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~1);
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Clears bit 1 instead: 0xFF becomes 0xFD.
    /// </summary>
    private static void Step927(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~2);
        emulator.B = emulator.data;
    }

    private static void Step928(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~2);
        emulator.C = emulator.data;
    }

    private static void Step929(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~2);
        emulator.D = emulator.data;
    }

    private static void Step930(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~2);
        emulator.E = emulator.data;
    }

    private static void Step931(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~2);
        emulator.H = emulator.data;
    }

    private static void Step932(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~2);
        emulator.L = emulator.data;
    }

    private static void Step933(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~2);
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Clears bit 2: 0xFF becomes 0xFB.
    /// </summary>
    private static void Step934(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~4);
        emulator.B = emulator.data;
    }

    private static void Step935(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~4);
        emulator.C = emulator.data;
    }

    private static void Step936(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~4);
        emulator.D = emulator.data;
    }

    private static void Step937(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~4);
        emulator.E = emulator.data;
    }

    private static void Step938(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~4);
        emulator.H = emulator.data;
    }

    private static void Step939(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~4);
        emulator.L = emulator.data;
    }

    private static void Step940(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~4);
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Clears bit 3: 0xFF becomes 0xF7.
    /// </summary>
    private static void Step941(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~8);
        emulator.B = emulator.data;
    }

    private static void Step942(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~8);
        emulator.C = emulator.data;
    }

    private static void Step943(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~8);
        emulator.D = emulator.data;
    }

    private static void Step944(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~8);
        emulator.E = emulator.data;
    }

    private static void Step945(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~8);
        emulator.H = emulator.data;
    }

    private static void Step946(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~8);
        emulator.L = emulator.data;
    }

    private static void Step947(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~8);
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Clears bit 4: 0xFF becomes 0xEF, and 0x10 becomes 0x00.
    /// </summary>
    private static void Step948(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~0x10);
        emulator.B = emulator.data;
    }

    private static void Step949(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~0x10);
        emulator.C = emulator.data;
    }

    private static void Step950(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~0x10);
        emulator.D = emulator.data;
    }

    private static void Step951(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~0x10);
        emulator.E = emulator.data;
    }

    private static void Step952(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~0x10);
        emulator.H = emulator.data;
    }

    private static void Step953(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = (byte) (emulator.data & ~0x10);
        emulator.L = emulator.data;
    }
}
