/*
 * Implements a set of per-cycle step routines for a stepped Z80 emulator, plus view objects that
 * expose its internal fields through the Z80Flags, Z80Interrupts, Z80Registers and
 * Z80ShadowRegisters base types. Each step routine is a static method that takes the emulator and
 * a ref ActionRequired. The routines here either change one bit of the emulator's data byte and
 * copy the result into a register, or compute an IY-based effective address into WZ and address.
 * Each view class stores only a reference to one emulator, so every get and set goes straight to
 * that emulator's fields, and any number of views over one emulator always agree. The registers
 * view also builds a shadow-registers view over the same emulator when it is constructed.
 */
namespace TordeBex.OakCpu.Z80;

using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

#pragma warning disable IDE0060 // Remove unused parameter
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable IDE0044 // Add readonly modifier

/// <summary>
/// Kind of bus action a step can report through its ref ActionRequired argument. None of the steps
/// here assign that argument, so the value the caller passed in comes back unchanged.
/// </summary>
public enum ActionRequired
{
    /// <summary>
    /// First member, so it has the value 0 and is what a default or uninitialised ActionRequired
    /// holds.
    /// </summary>
    None,
    OpcodeRead,
    MemoryRead,
    MemoryWrite,
    IORead,
    IOWrite
}

public sealed partial class Z80StepEmulator
{
    #region Step functions
    /// <summary>
    /// Clears bit 4 of data (the mask keeps the other seven bits) and copies the result to A, so
    /// data and A hold the same byte afterwards. Example: data 0x3F becomes 0x2F; if bit 4 is
    /// already clear the byte is unchanged.
    /// </summary>
    private static void Step954(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1110_1111;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins a run of seven routines that clear bit 5 with mask 0b1101_1111 and copy the result to
    /// B, C, D, E, H, L and A in that order; only the target register differs. Example: data 0xFF
    /// becomes 0xDF, and the cleared byte also stays in data.
    /// </summary>
    private static void Step955(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1101_1111;
        emulator.B = emulator.data;
    }

    private static void Step956(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1101_1111;
        emulator.C = emulator.data;
    }

    private static void Step957(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1101_1111;
        emulator.D = emulator.data;
    }

    /// <summary>
    /// Same bit-5 clear as its neighbours, storing into E; data 0x20 becomes 0x00.
    /// </summary>
    private static void Step958(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1101_1111;
        emulator.E = emulator.data;
    }

    private static void Step959(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1101_1111;
        emulator.H = emulator.data;
    }

    private static void Step960(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1101_1111;
        emulator.L = emulator.data;
    }

    /// <summary>
    /// Last of the bit-5 run, storing into A; the masked byte is also left in data.
    /// </summary>
    private static void Step961(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1101_1111;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-6 run: mask 0b1011_1111 clears bit 6, and the seven routines store into B, C,
    /// D, E, H, L and A in turn. Example: data 0xC0 becomes 0x80.
    /// </summary>
    private static void Step962(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1011_1111;
        emulator.B = emulator.data;
    }

    private static void Step963(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1011_1111;
        emulator.C = emulator.data;
    }

    private static void Step964(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1011_1111;
        emulator.D = emulator.data;
    }

    private static void Step965(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1011_1111;
        emulator.E = emulator.data;
    }

    private static void Step966(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1011_1111;
        emulator.H = emulator.data;
    }

    private static void Step967(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1011_1111;
        emulator.L = emulator.data;
    }

    /// <summary>
    /// Bit-6 clear for A; data 0x7F becomes 0x3F, with the result kept in data too.
    /// </summary>
    private static void Step968(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b1011_1111;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-7 run: mask 0b0111_1111 clears the top bit, so the result is always below
    /// 0x80. The routines store into B, C, D, E, H, L and A in turn. Example: data 0x81 becomes
    /// 0x01.
    /// </summary>
    private static void Step969(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b0111_1111;
        emulator.B = emulator.data;
    }

    private static void Step970(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b0111_1111;
        emulator.C = emulator.data;
    }

    private static void Step971(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b0111_1111;
        emulator.D = emulator.data;
    }

    private static void Step972(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b0111_1111;
        emulator.E = emulator.data;
    }

    private static void Step973(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b0111_1111;
        emulator.H = emulator.data;
    }

    private static void Step974(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b0111_1111;
        emulator.L = emulator.data;
    }

    /// <summary>
    /// Final clearing routine, storing into A; the routines after it set bits instead of clearing
    /// them.
    /// </summary>
    private static void Step975(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data &= 0b0111_1111;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-0 set run: OR with 0b0000_0001 turns bit 0 on and leaves the others alone,
    /// then the result goes to B, C, D, E, H, L or A. Setting is idempotent, so 0x01 stays 0x01,
    /// while 0x10 becomes 0x11.
    /// </summary>
    private static void Step976(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0001;
        emulator.B = emulator.data;
    }

    private static void Step977(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0001;
        emulator.C = emulator.data;
    }

    private static void Step978(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0001;
        emulator.D = emulator.data;
    }

    private static void Step979(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0001;
        emulator.E = emulator.data;
    }

    private static void Step980(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0001;
        emulator.H = emulator.data;
    }

    private static void Step981(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0001;
        emulator.L = emulator.data;
    }

    /// <summary>
    /// Bit-0 set for A; data 0xFE becomes 0xFF.
    /// </summary>
    private static void Step982(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0001;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-1 set run over B, C, D, E, H, L and A; data 0x00 becomes 0x02.
    /// </summary>
    private static void Step983(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0010;
        emulator.B = emulator.data;
    }

    private static void Step984(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0010;
        emulator.C = emulator.data;
    }

    private static void Step985(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0010;
        emulator.D = emulator.data;
    }

    private static void Step986(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0010;
        emulator.E = emulator.data;
    }

    private static void Step987(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0010;
        emulator.H = emulator.data;
    }

    private static void Step988(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0010;
        emulator.L = emulator.data;
    }

    private static void Step989(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0010;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-2 set run over B, C, D, E, H, L and A; data 0xF0 becomes 0xF4.
    /// </summary>
    private static void Step990(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0100;
        emulator.B = emulator.data;
    }

    private static void Step991(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0100;
        emulator.C = emulator.data;
    }

    private static void Step992(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0100;
        emulator.D = emulator.data;
    }

    private static void Step993(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0100;
        emulator.E = emulator.data;
    }

    private static void Step994(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0100;
        emulator.H = emulator.data;
    }

    private static void Step995(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0100;
        emulator.L = emulator.data;
    }

    private static void Step996(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_0100;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-3 set run over B, C, D, E, H, L and A; data 0x07 becomes 0x0F.
    /// </summary>
    private static void Step997(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_1000;
        emulator.B = emulator.data;
    }

    private static void Step998(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_1000;
        emulator.C = emulator.data;
    }

    private static void Step999(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_1000;
        emulator.D = emulator.data;
    }

    private static void Step1000(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_1000;
        emulator.E = emulator.data;
    }

    private static void Step1001(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_1000;
        emulator.H = emulator.data;
    }

    private static void Step1002(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_1000;
        emulator.L = emulator.data;
    }

    private static void Step1003(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0000_1000;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-4 set run over B, C, D, E, H, L and A; data 0x0F becomes 0x1F.
    /// </summary>
    private static void Step1004(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0001_0000;
        emulator.B = emulator.data;
    }

    private static void Step1005(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0001_0000;
        emulator.C = emulator.data;
    }

    private static void Step1006(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0001_0000;
        emulator.D = emulator.data;
    }

    private static void Step1007(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0001_0000;
        emulator.E = emulator.data;
    }

    private static void Step1008(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0001_0000;
        emulator.H = emulator.data;
    }

    private static void Step1009(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0001_0000;
        emulator.L = emulator.data;
    }

    private static void Step1010(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0001_0000;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-5 set run over B, C, D, E, H, L and A; data 0x40 becomes 0x60.
    /// </summary>
    private static void Step1011(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0010_0000;
        emulator.B = emulator.data;
    }

    private static void Step1012(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0010_0000;
        emulator.C = emulator.data;
    }

    private static void Step1013(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0010_0000;
        emulator.D = emulator.data;
    }

    private static void Step1014(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0010_0000;
        emulator.E = emulator.data;
    }

    private static void Step1015(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0010_0000;
        emulator.H = emulator.data;
    }

    private static void Step1016(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0010_0000;
        emulator.L = emulator.data;
    }

    private static void Step1017(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0010_0000;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-6 set run over B, C, D, E, H, L and A; data 0x80 becomes 0xC0.
    /// </summary>
    private static void Step1018(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0100_0000;
        emulator.B = emulator.data;
    }

    private static void Step1019(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0100_0000;
        emulator.C = emulator.data;
    }

    private static void Step1020(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0100_0000;
        emulator.D = emulator.data;
    }

    private static void Step1021(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0100_0000;
        emulator.E = emulator.data;
    }

    private static void Step1022(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0100_0000;
        emulator.H = emulator.data;
    }

    private static void Step1023(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0100_0000;
        emulator.L = emulator.data;
    }

    private static void Step1024(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b0100_0000;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Begins the bit-7 set run over B, C, D, E, H, L and A. The result is always 0x80 or above;
    /// data 0x7F becomes 0xFF.
    /// </summary>
    private static void Step1025(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b1000_0000;
        emulator.B = emulator.data;
    }

    private static void Step1026(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b1000_0000;
        emulator.C = emulator.data;
    }

    private static void Step1027(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b1000_0000;
        emulator.D = emulator.data;
    }

    private static void Step1028(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b1000_0000;
        emulator.E = emulator.data;
    }

    private static void Step1029(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b1000_0000;
        emulator.H = emulator.data;
    }

    private static void Step1030(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b1000_0000;
        emulator.L = emulator.data;
    }

    /// <summary>
    /// Last bit-setting routine, storing into A; data and A both end up with bit 7 set.
    /// </summary>
    private static void Step1031(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data |= 0b1000_0000;
        emulator.A = emulator.data;
    }

    /// <summary>
    /// Computes an address from IY plus the displacement byte held in latch and leaves it in both
    /// WZ and address.
    /// </summary>
    private static void Step1032(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Casting latch to sbyte makes 0x00 to 0x7F add 0 to 127 and 0x80 to 0xFF add -128 to -1.
        // The sum is an int and the ushort cast wraps it to 16 bits. Example: IY 0x1000 with latch
        // 0xFE adds -2 and gives 0x0FFE; IY 0xFFFF with latch 0x01 gives 0x10000, which wraps to
        // 0x0000. The trailing + 0 leaves the value as it is.
        emulator.WZ = (ushort)((ushort)(emulator.IY + unchecked((sbyte)emulator.latch)) + 0);
        // address is copied from WZ, so both hold the same effective address after this step.
        emulator.address = emulator.WZ;
    }
    #endregion
}

/// <summary>
/// Exposes each bit of the emulator's F register as a boolean: C is bit 0, N bit 1, PV bit 2, X bit
/// 3, H bit 4, Y bit 5, Z bit 6 and S bit 7. No copy of F is kept, so a write through a property
/// changes emulator.F at once and a direct change to F shows up on the next read.
/// </summary>
public sealed class Z80StepFlags : Z80Flags
{
    /// <summary>
    /// The one emulator whose F this view reads and writes; assigned only in the constructor.
    /// </summary>
    private readonly Z80StepEmulator emulator;

    /// <summary>
    /// Internal, so only code in the same assembly can create the view. The reference is stored
    /// without a null check, so a null emulator only fails on the first property access, with a
    /// NullReferenceException.
    /// </summary>
    internal Z80StepFlags(Z80StepEmulator emulator)
    {
        this.emulator = emulator;
    }

    /// <summary>
    /// Reads and writes bit 0 of F (mask 1).
    /// </summary>
    public override bool C
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 1) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            // Setting ORs the mask in and clearing ANDs with its complement, and either way the
            // other seven bits stay as they were. ~1 is the int -2, so the expression is an int
            // and the byte cast brings it back to 8 bits. Example: F 0x43 with C set to false
            // becomes 0x42.
            emulator.F = (byte)(value ? emulator.F | 1 : emulator.F & ~1);
        }
    }

    /// <summary>
    /// Reads and writes bit 1 of F (mask 2); F 0x00 with N set becomes 0x02.
    /// </summary>
    public override bool N
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 2) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = (byte)(value ? emulator.F | 2 : emulator.F & ~2);
        }
    }

    /// <summary>
    /// Reads and writes bit 2 of F (mask 4); F 0xFF with PV cleared becomes 0xFB.
    /// </summary>
    public override bool PV
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 4) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = (byte)(value ? emulator.F | 4 : emulator.F & ~4);
        }
    }

    /// <summary>
    /// Reads and writes bit 3 of F (mask 8), using the same set and clear pattern as the other
    /// flags.
    /// </summary>
    public override bool X
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 8) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = (byte)(value ? emulator.F | 8 : emulator.F & ~8);
        }
    }

    /// <summary>
    /// Reads and writes bit 4 of F (mask 16); F 0x10 reads as H true.
    /// </summary>
    public override bool H
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 16) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = (byte)(value ? emulator.F | 16 : emulator.F & ~16);
        }
    }

    /// <summary>
    /// Reads and writes bit 5 of F (mask 32); F 0x20 with Y cleared becomes 0x00.
    /// </summary>
    public override bool Y
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 32) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = (byte)(value ? emulator.F | 32 : emulator.F & ~32);
        }
    }

    /// <summary>
    /// Reads and writes bit 6 of F (mask 64). This is the flag bit and is separate from the byte
    /// register that Z80StepRegisters.Z exposes.
    /// </summary>
    public override bool Z
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 64) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = (byte)(value ? emulator.F | 64 : emulator.F & ~64);
        }
    }

    /// <summary>
    /// Reads and writes bit 7 of F (mask 128); F 0x00 with S set becomes 0x80.
    /// </summary>
    public override bool S
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return (emulator.F & 128) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = (byte)(value ? emulator.F | 128 : emulator.F & ~128);
        }
    }
}

/// <summary>
/// Exposes the emulator's halted, iff1, iff2, im and interrupt fields through Z80Interrupts. Each
/// property passes values straight through with no checks and no side effects.
/// </summary>
public sealed class Z80StepInterrupts : Z80Interrupts
{
    /// <summary>
    /// The emulator whose interrupt fields are read and written; assigned only in the constructor.
    /// </summary>
    private readonly Z80StepEmulator emulator;

    /// <summary>
    /// Internal, so only the same assembly can create this view; the reference is stored without a
    /// null check.
    /// </summary>
    internal Z80StepInterrupts(Z80StepEmulator emulator)
    {
        this.emulator = emulator;
    }

    public override bool Halted
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.halted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.halted = value;
        }
    }

    /// <summary>
    /// IFF1 and IFF2 are separate fields, and setting one here does not change the other.
    /// </summary>
    public override bool IFF1
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.iff1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.iff1 = value;
        }
    }

    public override bool IFF2
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.iff2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.iff2 = value;
        }
    }

    /// <summary>
    /// Any byte is stored as given; nothing here limits the value to particular mode numbers.
    /// </summary>
    public override byte IM
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.im;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.im = value;
        }
    }

    /// <summary>
    /// Direct access to the emulator's interrupt field; writing it here only sets the field.
    /// </summary>
    public override bool Interrupt
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.interrupt;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.interrupt = value;
        }
    }
}

/// <summary>
/// Pass-through view of the emulator's registers: every property reads or writes the matching
/// emulator member without conversion. Both 8-bit and 16-bit forms are offered, such as A with AF
/// and IX with IXH and IXL. Keeping a pair and its halves consistent is left to the emulator's own
/// members, not to this class.
/// </summary>
public sealed class Z80StepRegisters : Z80Registers
{
    /// <summary>
    /// The emulator whose registers this view exposes; assigned in the constructor after the base
    /// call.
    /// </summary>
    private readonly Z80StepEmulator emulator;

    /// <summary>
    /// Creates a shadow-register view over the same emulator and passes it to the base constructor,
    /// so Shadow and this view reach the same state. The base call runs before this.emulator is
    /// assigned.
    /// </summary>
    internal Z80StepRegisters(Z80StepEmulator emulator) : base(new Z80StepShadowRegisters(emulator))
    {
        this.emulator = emulator;
    }

    public override byte A
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.A;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.A = value;
        }
    }

    /// <summary>
    /// AF combines A and F, so a write here can change both the A value and the flags seen through
    /// Z80StepFlags.
    /// </summary>
    public override ushort AF
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.AF;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.AF = value;
        }
    }

    public override byte B
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.B;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.B = value;
        }
    }

    public override ushort BC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.BC;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.BC = value;
        }
    }

    public override byte C
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.C;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.C = value;
        }
    }

    public override byte D
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.D;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.D = value;
        }
    }

    public override ushort DE
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.DE;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.DE = value;
        }
    }

    public override byte E
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.E;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.E = value;
        }
    }

    public override byte F
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.F;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.F = value;
        }
    }

    public override byte H
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.H;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.H = value;
        }
    }

    public override ushort HL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.HL;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.HL = value;
        }
    }

    public override byte I
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.I;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.I = value;
        }
    }

    public override ushort IR
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.IR;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.IR = value;
        }
    }

    public override ushort IX
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.IX;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.IX = value;
        }
    }

    public override byte IXH
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.IXH;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.IXH = value;
        }
    }

    public override byte IXL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.IXL;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.IXL = value;
        }
    }

    /// <summary>
    /// IY is the base that Step1032 adds the signed latch displacement to, so a value set here
    /// changes the next address that step computes.
    /// </summary>
    public override ushort IY
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.IY;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.IY = value;
        }
    }

    public override byte IYH
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.IYH;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.IYH = value;
        }
    }

    public override byte IYL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.IYL;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.IYL = value;
        }
    }

    public override byte L
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.L;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.L = value;
        }
    }

    public override ushort PC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.PC;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.PC = value;
        }
    }

    /// <summary>
    /// Q is a byte register of the emulator, passed through like the others.
    /// </summary>
    public override byte Q
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.Q;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.Q = value;
        }
    }

    public override byte R
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.R;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.R = value;
        }
    }

    public override ushort SP
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.SP;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.SP = value;
        }
    }

    /// <summary>
    /// W is a byte register of the emulator, exposed alongside WZ.
    /// </summary>
    public override byte W
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.W;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.W = value;
        }
    }

    /// <summary>
    /// Exposes the WZ value that Step1032 writes, so the address computed there can be read through
    /// this property.
    /// </summary>
    public override ushort WZ
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.WZ;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.WZ = value;
        }
    }

    /// <summary>
    /// This Z is the emulator's byte register, not the zero flag, which Z80StepFlags.Z exposes.
    /// </summary>
    public override byte Z
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.Z = value;
        }
    }

    /// <summary>
    /// Narrows the base Shadow to the step type. The constructor gives the base a
    /// Z80StepShadowRegisters, so the cast succeeds as long as base.Shadow returns that same
    /// object.
    /// </summary>
    public override Z80StepShadowRegisters Shadow => (Z80StepShadowRegisters)base.Shadow;
}

/// <summary>
/// Exposes the emulator's Shadow_AF, Shadow_BC, Shadow_DE and Shadow_HL as 16-bit pairs, with no
/// byte halves. Values pass straight through, so exchanging main and shadow registers elsewhere is
/// visible here at once.
/// </summary>
public sealed class Z80StepShadowRegisters : Z80ShadowRegisters
{
    /// <summary>
    /// The emulator whose shadow pairs are exposed; assigned only in the constructor.
    /// </summary>
    private readonly Z80StepEmulator emulator;

    /// <summary>
    /// Internal; the Z80StepRegisters constructor creates one over the same emulator it wraps.
    /// </summary>
    internal Z80StepShadowRegisters(Z80StepEmulator emulator)
    {
        this.emulator = emulator;
    }

    public override ushort AF
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.Shadow_AF;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.Shadow_AF = value;
        }
    }

    public override ushort BC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.Shadow_BC;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.Shadow_BC = value;
        }
    }

    public override ushort DE
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.Shadow_DE;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.Shadow_DE = value;
        }
    }

    public override ushort HL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            return emulator.Shadow_HL;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            emulator.Shadow_HL = value;
        }
    }
}
