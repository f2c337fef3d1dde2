/*
 * Micro-steps of a Z80 emulator: each static method takes the emulator and a ref ActionRequired
 * and works only through the emulator's register fields and the shared data, address, latch, WZ,
 * Q, currentStep and opcodeStepTable fields. They cover block transfer, compare and I/O steps that
 * either finish or rewind PC to repeat, IY arithmetic, loads, stores and pushes, IY- or
 * IX-plus-displacement address setup, and rotates whose result lands in both data and a register.
 * Steps that finish an instruction copy F into Q, or clear Q, and then call HandleInterrupts.
 * Unless that call returns true, they reset currentStep to 0. Steps that end an IY-prefixed
 * operation point opcodeStepTable back at the no-prefix table.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Decrements BC and, only once BC reaches 0, builds the final flags and ends the instruction;
    /// while BC stays non-zero the method leaves F and currentStep untouched.
    /// </summary>
    private static void Step770(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // A + data feeds only flag bits 3 and 5. For example, A = 0x02 and data = 0x08 give diff =
        // 0x0A, whose bits 3 and 1 are both set, so both flag bits are set.
        var diff = emulator.A + emulator.data;
        --emulator.BC;
        if (emulator.BC == 0)
        {
            var temp2 = diff & 8;
            var temp3 = diff & 2;
            // 193 is 0b11000001, so bits 7, 6 and 0 of F are kept and every other bit is rebuilt
            // below, which leaves bits 4 and 1 cleared.
            var newFlags = emulator.F & 193;
            // Bit 2 reflects whether BC is non-zero after the decrement.
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
            newFlags |= Unsafe.BitCast<bool, byte>(temp2 != 0) << 3;
            newFlags |= Unsafe.BitCast<bool, byte>(temp3 != 0) << 5;
            emulator.F = (byte)newFlags;
            // Q gets a copy of the final flags.
            emulator.Q = emulator.F;
            // If HandleInterrupts returns true, currentStep is left as it is; otherwise it is
            // reset to 0 so the next call starts a new step sequence.
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Repeat path of the BC-counted step above: it moves PC back two bytes and recomputes the
    /// flags, taking bits 3 and 5 from PCH instead of from A + data.
    /// </summary>
    private static void Step771(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // WZ is taken between the two decrements, so PC = 0x1002 ends as WZ = 0x1001 and PC =
        // 0x1000. Bits 3 and 5 below are then read from the rewound PCH.
        --emulator.PC;
        emulator.WZ = emulator.PC;
        --emulator.PC;
        var temp4 = emulator.PCH & 8;
        var temp5 = emulator.PCH & 32;
        var newFlags = emulator.F & 193;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(temp4 != 0) << 3;
        newFlags |= Unsafe.BitCast<bool, byte>(temp5 != 0) << 5;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Compare step: decrements BC, increments WZ and subtracts data from A into latch. Flags are
    /// written and the instruction ends only when the bytes match or BC reaches 0.
    /// </summary>
    private static void Step772(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        --emulator.BC;
        ++emulator.WZ;
        // latch holds the 8-bit difference, and Step773 reads it again without recomputing it.
        emulator.latch = (byte)(emulator.A - emulator.data);
        if (emulator.latch == 0 || emulator.BC == 0)
        {
            // The result is reduced by the half-borrow bit before bits 3 and 1 are taken. For
            // example, A = 0x10 and data = 0x01 give latch 0x0F; A ^ data ^ latch = 0x1E has bit 4
            // set, so nmh = 0x0E and flag bits 3 and 5 are both set.
            var nmh = emulator.latch - (((emulator.A ^ emulator.data ^ emulator.latch) & 16) >> 4);
            var temp5 = nmh & 8;
            var temp3 = nmh & 2;
            // Starting at 2 sets bit 1. Bit 7 then comes from latch, bit 0 is carried over from F,
            // bit 4 is the half-borrow and bit 6 is set when latch is 0.
            var newFlags = 2;
            newFlags |= emulator.latch & 128;
            newFlags |= emulator.F & 1;
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
            newFlags |= Unsafe.BitCast<bool, byte>(temp5 != 0) << 3;
            newFlags |= (emulator.A ^ emulator.data ^ emulator.latch) & 16;
            newFlags |= Unsafe.BitCast<bool, byte>(temp3 != 0) << 5;
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.latch == 0) << 6;
            emulator.F = (byte)newFlags;
            emulator.Q = emulator.F;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Repeat path of the compare: rewinds PC by two with WZ at PC - 1, as Step771 does. It
    /// rebuilds the flags from the latch, A and data already in place, but takes bits 3 and 5 from
    /// PCH.
    /// </summary>
    private static void Step773(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        --emulator.PC;
        emulator.WZ = emulator.PC;
        --emulator.PC;
        var temp4 = emulator.PCH & 8;
        var temp5 = emulator.PCH & 32;
        var newFlags = 2;
        newFlags |= emulator.latch & 128;
        newFlags |= emulator.F & 1;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(temp4 != 0) << 3;
        newFlags |= (emulator.A ^ emulator.data ^ emulator.latch) & 16;
        newFlags |= Unsafe.BitCast<bool, byte>(temp5 != 0) << 5;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.latch == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Block-I/O end check: flags and completion happen only when B has reached 0; otherwise the
    /// method does nothing.
    /// </summary>
    private static void Step774(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        if (emulator.B == 0)
        {
            // C + 1 is truncated to a byte before the addition, so C = 0xFF contributes 0 and not
            // 256.
            var nmh = emulator.C + 1;
            // diff is a 9-bit sum; any value above 255 sets both bit 0 and bit 4 of the flags.
            var diff = emulator.data + (nmh & 255);
            var temp6 = (emulator.B & 8) != 0;
            var temp3 = (emulator.B & 2) != 0;
            var temp8 = diff > 255;
            // ~PopCount(x) & 1 is 1 when x has an even number of set bits. For example, x = 3 has
            // two bits set, so parity is true and bit 2 is set.
            var parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1) == 1;
            int newFlags = Unsafe.BitCast<bool, byte>(diff > 255);
            // Bit 7 of data is shifted down into flag bit 1: 128 >> 6 = 2.
            newFlags |= (emulator.data & 128) >> 6;
            newFlags |= Unsafe.BitCast<bool, byte>(parity) << 2;
            newFlags |= Unsafe.BitCast<bool, byte>(temp6) << 3;
            newFlags |= Unsafe.BitCast<bool, byte>(temp8) << 4;
            newFlags |= Unsafe.BitCast<bool, byte>(temp3) << 5;
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
            newFlags |= emulator.B & 128;
            emulator.F = (byte)newFlags;
            emulator.Q = emulator.F;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Rewinds PC by two and sets WZ to the byte after the new PC, the same result Step771 reaches
    /// with two single decrements.
    /// </summary>
    private static void Step775(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.PC -= 2;
        emulator.WZ = (ushort)(emulator.PC + 1);
    }

    /// <summary>
    /// Repeat-path flags for the C + 1 variant: bits 3 and 5 come from PCH. The half-carry flag and
    /// the parity input depend on whether the sum overflowed and on bit 7 of data. The step always
    /// finishes the instruction.
    /// </summary>
    private static void Step776(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var nmh = emulator.C + 1;
        var diff = emulator.data + (nmh & 255);
        var temp7 = (emulator.PCH & 8) != 0;
        var temp5 = (emulator.PCH & 32) != 0;
        bool temp10;
        bool parity;
        // Three cases. With a carry and data bit 7 set, H is set when B's low nibble is 0 and
        // parity also folds in (B - 1) & 7. With a carry and bit 7 clear, H tests for a low nibble
        // of 15 and uses (B + 1) & 7. Without a carry, H is clear and B & 7 is used.
        if (diff > 255)
        {
            if ((emulator.data & 128) != 0)
            {
                temp10 = (emulator.B & 15) == 0;
                // & binds tighter than ^, so this XORs two even-parity bits and then 1. Two even
                // inputs give 1 ^ 1 ^ 1 = 1, which sets the parity flag.
                parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)((emulator.B - 1) & 7)) & 1 ^ 1) == 1;
            }
            else
            {
                temp10 = (emulator.B & 15) == 15;
                parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)((emulator.B + 1) & 7)) & 1 ^ 1) == 1;
            }
        }
        else
        {
            temp10 = false;
            parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)(emulator.B & 7)) & 1 ^ 1) == 1;
        }

        int newFlags = Unsafe.BitCast<bool, byte>(diff > 255);
        newFlags |= (emulator.data & 128) >> 6;
        newFlags |= Unsafe.BitCast<bool, byte>(parity) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(temp7) << 3;
        newFlags |= Unsafe.BitCast<bool, byte>(temp10) << 4;
        newFlags |= Unsafe.BitCast<bool, byte>(temp5) << 5;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        newFlags |= emulator.B & 128;
        emulator.F = (byte)newFlags;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Same end check as Step774, but the byte added to data is L instead of C + 1.
    /// </summary>
    private static void Step777(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        if (emulator.B == 0)
        {
            // L is already a byte, so the & 255 leaves it unchanged.
            var diff = emulator.data + (emulator.L & 255);
            var temp6 = (emulator.B & 8) != 0;
            var temp3 = (emulator.B & 2) != 0;
            var temp8 = diff > 255;
            var parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1) == 1;
            int newFlags = Unsafe.BitCast<bool, byte>(diff > 255);
            newFlags |= (emulator.data & 128) >> 6;
            newFlags |= Unsafe.BitCast<bool, byte>(parity) << 2;
            newFlags |= Unsafe.BitCast<bool, byte>(temp6) << 3;
            newFlags |= Unsafe.BitCast<bool, byte>(temp8) << 4;
            newFlags |= Unsafe.BitCast<bool, byte>(temp3) << 5;
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
            newFlags |= emulator.B & 128;
            emulator.F = (byte)newFlags;
            emulator.Q = emulator.F;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Same repeat-path flag rules as Step776, with L as the addend instead of C + 1.
    /// </summary>
    private static void Step778(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var diff = emulator.data + (emulator.L & 255);
        var temp7 = (emulator.PCH & 8) != 0;
        var temp5 = (emulator.PCH & 32) != 0;
        bool temp10;
        bool parity;
        if (diff > 255)
        {
            if ((emulator.data & 128) != 0)
            {
                temp10 = (emulator.B & 15) == 0;
                parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)((emulator.B - 1) & 7)) & 1 ^ 1) == 1;
            }
            else
            {
                temp10 = (emulator.B & 15) == 15;
                parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)((emulator.B + 1) & 7)) & 1 ^ 1) == 1;
            }
        }
        else
        {
            temp10 = false;
            parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)(emulator.B & 7)) & 1 ^ 1) == 1;
        }

        int newFlags = Unsafe.BitCast<bool, byte>(diff > 255);
        newFlags |= (emulator.data & 128) >> 6;
        newFlags |= Unsafe.BitCast<bool, byte>(parity) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(temp7) << 3;
        newFlags |= Unsafe.BitCast<bool, byte>(temp10) << 4;
        newFlags |= Unsafe.BitCast<bool, byte>(temp5) << 5;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        newFlags |= emulator.B & 128;
        emulator.F = (byte)newFlags;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Like Step772, but WZ counts down instead of up; it ends on a match or when BC reaches 0.
    /// </summary>
    private static void Step779(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        --emulator.BC;
        --emulator.WZ;
        emulator.latch = (byte)(emulator.A - emulator.data);
        if (emulator.latch == 0 || emulator.BC == 0)
        {
            var nmh = emulator.latch - (((emulator.A ^ emulator.data ^ emulator.latch) & 16) >> 4);
            var temp5 = nmh & 8;
            var temp3 = nmh & 2;
            var newFlags = 2;
            newFlags |= emulator.latch & 128;
            newFlags |= emulator.F & 1;
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
            newFlags |= Unsafe.BitCast<bool, byte>(temp5 != 0) << 3;
            newFlags |= (emulator.A ^ emulator.data ^ emulator.latch) & 16;
            newFlags |= Unsafe.BitCast<bool, byte>(temp3 != 0) << 5;
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.latch == 0) << 6;
            emulator.F = (byte)newFlags;
            emulator.Q = emulator.F;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Same end check as Step774, with C - 1 truncated to a byte: C = 0 contributes 0xFF.
    /// </summary>
    private static void Step780(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        if (emulator.B == 0)
        {
            var nmh = emulator.C - 1;
            var diff = emulator.data + (nmh & 255);
            var temp6 = (emulator.B & 8) != 0;
            var temp3 = (emulator.B & 2) != 0;
            var temp8 = diff > 255;
            var parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1) == 1;
            int newFlags = Unsafe.BitCast<bool, byte>(diff > 255);
            newFlags |= (emulator.data & 128) >> 6;
            newFlags |= Unsafe.BitCast<bool, byte>(parity) << 2;
            newFlags |= Unsafe.BitCast<bool, byte>(temp6) << 3;
            newFlags |= Unsafe.BitCast<bool, byte>(temp8) << 4;
            newFlags |= Unsafe.BitCast<bool, byte>(temp3) << 5;
            newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
            newFlags |= emulator.B & 128;
            emulator.F = (byte)newFlags;
            emulator.Q = emulator.F;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Same repeat-path flag rules as Step776, with the byte C - 1 as the addend.
    /// </summary>
    private static void Step781(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var nmh = emulator.C - 1;
        var diff = emulator.data + (nmh & 255);
        var temp7 = (emulator.PCH & 8) != 0;
        var temp5 = (emulator.PCH & 32) != 0;
        bool temp10;
        bool parity;
        if (diff > 255)
        {
            if ((emulator.data & 128) != 0)
            {
                temp10 = (emulator.B & 15) == 0;
                parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)((emulator.B - 1) & 7)) & 1 ^ 1) == 1;
            }
            else
            {
                temp10 = (emulator.B & 15) == 15;
                parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)((emulator.B + 1) & 7)) & 1 ^ 1) == 1;
            }
        }
        else
        {
            temp10 = false;
            parity = (~BitOperations.PopCount((byte)((diff & 7) ^ emulator.B)) & 1 ^ ~BitOperations.PopCount((byte)(emulator.B & 7)) & 1 ^ 1) == 1;
        }

        int newFlags = Unsafe.BitCast<bool, byte>(diff > 255);
        newFlags |= (emulator.data & 128) >> 6;
        newFlags |= Unsafe.BitCast<bool, byte>(parity) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(temp7) << 3;
        newFlags |= Unsafe.BitCast<bool, byte>(temp10) << 4;
        newFlags |= Unsafe.BitCast<bool, byte>(temp5) << 5;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        newFlags |= emulator.B & 128;
        emulator.F = (byte)newFlags;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Adds BC to IY as 16-bit values, sets WZ to the old IY + 1 and returns decoding to the
    /// no-prefix table.
    /// </summary>
    private static void Step782(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var nmh = emulator.IY;
        var diff = emulator.BC;
        // temp3 is an int, so bit 16 of it keeps the carry out of the 16-bit addition before IY is
        // truncated.
        var temp3 = nmh + diff;
        var temp4 = temp3 >> 8;
        emulator.IY = (ushort)temp3;
        emulator.WZ = (ushort)(nmh + 1);
        // 40 is 0b00101000, so flag bits 5 and 3 are copied from the high byte of the result.
        var newFlags = temp4 & 40;
        // 196 is 0b11000100, so bits 7, 6 and 2 of F survive the addition unchanged.
        newFlags |= emulator.F & 196;
        newFlags |= temp3 >> 16 & 1;
        // Bit 12 of old ^ result ^ addend is the carry out of bit 11; shifting it right by 8 lands
        // it in flag bit 4. For example, IY = 0x0FFF and BC = 0x0001 give 0x1FFE, so bit 4 is set.
        newFlags |= ((nmh ^ temp3 ^ diff) & 4096) >> 8;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same 16-bit addition and flag rules as Step782, with DE as the addend.
    /// </summary>
    private static void Step783(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var nmh = emulator.IY;
        var diff = emulator.DE;
        var temp3 = nmh + diff;
        var temp4 = temp3 >> 8;
        emulator.IY = (ushort)temp3;
        emulator.WZ = (ushort)(nmh + 1);
        var newFlags = temp4 & 40;
        newFlags |= emulator.F & 196;
        newFlags |= temp3 >> 16 & 1;
        newFlags |= ((nmh ^ temp3 ^ diff) & 4096) >> 8;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Loads data into the low byte of IY; Step785 fills the high byte.
    /// </summary>
    private static void Step784(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.IYL = emulator.data;
    }
    
    private static void Step785(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.IYH = emulator.data;
    }

    /// <summary>
    /// First half of a 16-bit store: the low byte of IY goes to address WZ, and WZ then advances so
    /// that Step787 stores the high byte at the next address.
    /// </summary>
    private static void Step786(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.IYL;
        ++emulator.WZ;
    }

    private static void Step787(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.IYH;
    }

    /// <summary>
    /// Increments IY as a 16-bit value with no flag change, wrapping 0xFFFF to 0, and returns to
    /// the no-prefix table.
    /// </summary>
    private static void Step788(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ++emulator.IY;
    }

    /// <summary>
    /// Doubles IY by adding it to itself under the Step782 flag rules. IY = 0x8000 gives 0x10000,
    /// so IY becomes 0 and flag bit 0 is set.
    /// </summary>
    private static void Step791(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var nmh = emulator.IY;
        var diff = emulator.IY;
        var temp3 = nmh + diff;
        var temp4 = temp3 >> 8;
        emulator.IY = (ushort)temp3;
        emulator.WZ = (ushort)(nmh + 1);
        var newFlags = temp4 & 40;
        newFlags |= emulator.F & 196;
        newFlags |= temp3 >> 16 & 1;
        newFlags |= ((nmh ^ temp3 ^ diff) & 4096) >> 8;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Decrements IY with no flag change and returns to the no-prefix table.
    /// </summary>
    private static void Step792(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        --emulator.IY;
    }

    /// <summary>
    /// Forms the indexed address by reading data as a signed displacement. IY = 0x1000 and data =
    /// 0xFE give 0x0FFE; the ushort cast wraps IY = 0x0001 with data = 0x80 to 0xFF81.
    /// </summary>
    private static void Step795(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
    }

    /// <summary>
    /// Same address calculation, but the displacement comes from latch instead of data.
    /// </summary>
    private static void Step796(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
    }

    /// <summary>
    /// Same 16-bit addition and flag rules as Step782, with SP as the addend.
    /// </summary>
    private static void Step797(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var nmh = emulator.IY;
        var diff = emulator.SP;
        var temp3 = nmh + diff;
        var temp4 = temp3 >> 8;
        emulator.IY = (ushort)temp3;
        emulator.WZ = (ushort)(nmh + 1);
        var newFlags = temp4 & 40;
        newFlags |= emulator.F & 196;
        newFlags |= temp3 >> 16 & 1;
        newFlags |= ((nmh ^ temp3 ^ diff) & 4096) >> 8;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same indexed address calculation as Step795.
    /// </summary>
    private static void Step800(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
    }

    /// <summary>
    /// The displacement in data must be read before data is overwritten with B, the value to be
    /// stored at the computed address.
    /// </summary>
    private static void Step821(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        // Swapping this line with the WZ calculation would use B as the displacement.
        emulator.data = emulator.B;
    }

    /// <summary>
    /// Same pattern as Step821: the address is computed from IY and data, then data takes the
    /// register to be stored, here C.
    /// </summary>
    private static void Step822(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.C;
    }

    private static void Step823(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.D;
    }

    private static void Step824(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.E;
    }

    private static void Step825(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.H;
    }

    private static void Step826(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.L;
    }

    private static void Step827(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.A;
    }

    /// <summary>
    /// Switches decoding to the FDCB step table and puts the current PC on the address bus,
    /// advancing PC past that byte.
    /// </summary>
    private static void Step846(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.opcodeStepTable = OpcodeStepTableFDCB;
        emulator.address = emulator.PC;
        ++emulator.PC;
    }

    /// <summary>
    /// Loads data with IY's high byte and leaves address as it is.
    /// </summary>
    private static void Step848(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = emulator.IYH;
    }

    /// <summary>
    /// Puts SP on the address bus with IY's low byte as the data.
    /// </summary>
    private static void Step849(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.SP;
        emulator.data = emulator.IYL;
    }

    /// <summary>
    /// Copies WZ into IY, clears Q and finishes the instruction under the same HandleInterrupts
    /// rule as the other finishing steps.
    /// </summary>
    private static void Step850(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.IY = emulator.WZ;
        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// SP is decremented before it is used, so this high byte goes one below the old SP and Step852
    /// then puts the low byte below it.
    /// </summary>
    private static void Step851(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        --emulator.SP;
        emulator.address = emulator.SP;
        emulator.data = emulator.IYH;
    }

    private static void Step852(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        --emulator.SP;
        emulator.address = emulator.SP;
        emulator.data = emulator.IYL;
    }

    /// <summary>
    /// Copies IY into SP and returns to the no-prefix table.
    /// </summary>
    private static void Step854(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.SP = emulator.IY;
    }

    /// <summary>
    /// Forms the address from IX, not IY, plus the signed displacement held in latch.
    /// </summary>
    private static void Step855(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
    }

    /// <summary>
    /// Rotates data left by one bit, with bit 7 wrapping into bit 0. The result stays in data and
    /// is also copied into B.
    /// </summary>
    private static void Step856(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        // For example, 0x81 becomes (0x102 | 0x01) cast to a byte, which is 0x03; the old bit 7
        // becomes the carry.
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.B = emulator.data;
        // 168 is 0b10101000, so flag bits 7, 5 and 3 are copied from the result. Bits 4 and 1 are
        // never set here.
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        // Bit 2 is set when the result has an even number of set bits; 0x03 has two, so it is set.
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same left rotate as Step856, with the result copied into C.
    /// </summary>
    private static void Step857(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.C = emulator.data;
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same left rotate, with the result copied into D.
    /// </summary>
    private static void Step858(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.D = emulator.data;
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same left rotate, with the result copied into E.
    /// </summary>
    private static void Step859(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.E = emulator.data;
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same left rotate, with the result copied into H.
    /// </summary>
    private static void Step860(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.H = emulator.data;
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same left rotate, with the result copied into L.
    /// </summary>
    private static void Step861(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.L = emulator.data;
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same left rotate, with the result copied into A.
    /// </summary>
    private static void Step862(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
        emulator.A = emulator.data;
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Rotates data right by one bit, with bit 0 wrapping into bit 7 and also becoming the carry;
    /// the result is copied into B.
    /// </summary>
    private static void Step863(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        // The byte cast drops the upper bits of data << 7. For example, 0x01 becomes 0x80, so both
        // the carry and bit 7 of the flags are set.
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.B = emulator.data;
        var newFlags = temp & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same right rotate, with the result copied into C.
    /// </summary>
    private static void Step864(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.C = emulator.data;
        var newFlags = temp & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same right rotate, with the result copied into D.
    /// </summary>
    private static void Step865(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.D = emulator.data;
        var newFlags = temp & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same right rotate, with the result copied into E.
    /// </summary>
    private static void Step866(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.E = emulator.data;
        var newFlags = temp & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same right rotate, with the result copied into H.
    /// </summary>
    private static void Step867(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.H = emulator.data;
        var newFlags = temp & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same right rotate, with the result copied into L.
    /// </summary>
    private static void Step868(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.L = emulator.data;
        var newFlags = temp & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Same right rotate, with the result copied into A.
    /// </summary>
    private static void Step869(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
        emulator.A = emulator.data;
        var newFlags = temp & 1;
        newFlags |= emulator.data & 168;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }

    /// <summary>
    /// Rotates data left through the carry: the old carry flag fills bit 0 and the old bit 7
    /// becomes the new carry; the result is copied into B.
    /// </summary>
    private static void Step870(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var temp = emulator.data;
        // F is read here, before it is overwritten below. For example, data = 0x80 with the carry
        // set gives 0x01 and sets the carry again.
        emulator.data = (byte)(emulator.data << 1 | emulator.F & 1);
        emulator.B = emulator.data;
        var newFlags = emulator.data & 168;
        newFlags |= temp >> 7 & 1;
        newFlags |= (~BitOperations.PopCount(emulator.data) & 1) << 2;
        newFlags |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)newFlags;
    }
}
