/*
 * Gives typed access to the Z80 flag register F, which lives in a Registers object. Each bool
 * property reads or writes one bit of F in place, so a Flags instance holds no copy and every
 * change shows through Registers at once. Bits run C=0, N=1, PV=2, X=3, H=4, Y=5, Z=6, S=7, and
 * GetCondition maps branch conditions onto them. The nested static Set, Reset, Copy and Take
 * classes work on an int value of F instead and return a new int, which the caller must store
 * back. Masks holds the bit patterns both sides share.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80;

public sealed class Flags : IEquatable<Flags>, IEquatable<byte>
{
    /// <summary>
    /// The flags are bits of registers.F. This field is the only state, and it is shared with
    /// anything else that holds the same Registers.
    /// </summary>
    private readonly Registers registers;

    /// <summary>
    /// Only code in the same assembly can build one, and it must pass the Registers whose F it will
    /// view.
    /// </summary>
    internal Flags(Registers registers)
    {
        this.registers = registers;
    }

    /// <summary>
    /// Has any instruction modified the flags register since this property was last set to false.
    /// </summary>
    /// <remarks>
    /// Used for determining whether certain BIT 5 and BIT 3 flags are set or reset. See http://www.worldofspectrum.org/faq/reference/z80reference.htm#BIT53 for more details.
    /// </remarks>
    public bool Modified { get; internal set; }

    /// <summary>
    /// Maps a condition name to its flag test: M and P test whether the sign bit S is set or clear,
    /// and PE and PO test PV. Any other name throws UnreachableException, so the name must be one
    /// of these eight exact strings.
    /// </summary>
    internal bool GetCondition(Condition condition)
    {
        return condition.Name switch
        {
            "C" => C,
            "NC" => !C,
            "Z" => Z,
            "NZ" => !Z,
            "M" => S,
            "P" => !S,
            "PE" => PV,
            "PO" => !PV,
            _ => throw new UnreachableException()
        };
    }

    /// <summary>
    /// Bit 0. Each flag property below reads or writes one bit index of F through GetFlag and
    /// SetFlag, and only the index differs between them.
    /// </summary>
    public bool C
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(0);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(0, value);
    }

    public bool N
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(1);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(1, value);
    }

    public bool PV
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(2);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(2, value);
    }

    public bool X
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(3);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(3, value);
    }

    public bool H
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(4);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(4, value);
    }

    public bool Y
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(5);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(5, value);
    }

    public bool Z
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(6);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(6, value);
    }

    public bool S
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetFlag(7);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetFlag(7, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void CopyBitsFrom(byte value, byte mask)
    {
        registers.F = registers.F.CopyBitsFrom(value, mask);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void CopyCHNFrom(byte value)
    {
        // The mask C|H|N is 0b00010011, so only bits 0, 1 and 4 of value reach F.
        CopyBitsFrom(value, Masks.C | Masks.H | Masks.N);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void CopyXYFrom(byte value)
    {
        // Mask 0b00101000: bits 5 and 3.
        CopyBitsFrom(value, Masks.XY);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void CopySXYFrom(byte value)
    {
        // Mask 0b10101000: bits 7, 5 and 3.
        CopyBitsFrom(value, Masks.SXY);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void ResetHN()
    {
        // Clears bits 4 and 1 and keeps the rest, so F=0xFF becomes 0xED.
        registers.F &= Masks.HNCompliment;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool GetFlag(int index)
    {
        return registers.F.GetBit(index);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void SetFlag(int index, bool value)
    {
        // SetBit and ResetBit are used as value-returning calls, so their result has to be
        // assigned back to F.
        registers.F = value ? registers.F.SetBit(index) : registers.F.ResetBit(index);
    }

    public bool Equals(byte other)
    {
        // Compares only the raw bit pattern, so a Flags equals any byte with the same eight bits.
        return registers.F == other;
    }

    public bool Equals(Flags? other)
    {
        // Two Flags over different Registers are equal when their F bytes match. A null other
        // makes the lifted comparison false.
        return registers.F == other?.registers.F;
    }

    public override bool Equals(object? obj)
    {
        // A boxed byte is compared directly. Any other object goes through the Flags overload, so
        // null and non-Flags objects give false.
        return obj switch
        {
            byte bits => registers.F == bits,
            _ => Equals(obj as Flags)
        };
    }

    public override int GetHashCode()
    {
        // The hash follows the current F, so it changes whenever a flag is set or cleared.
        return registers.F.GetHashCode();
    }

    public static bool operator ==(Flags? left, Flags? right)
    {
        // Resolves to the static object.Equals. It gives true when both sides are null or are the
        // same reference, and false when only one is null. Otherwise it calls the Equals(object)
        // override.
        return Equals(left, right);
    }

    public static bool operator !=(Flags? left, Flags? right)
    {
        return !Equals(left, right);
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder(60);
        // Disposing the writer at the end of the method leaves the builder's text intact.
        using var writer = new StringWriter(builder);
        AppendTo(writer);
        return builder.ToString();
    }

    /// <summary>
    /// Writes eight characters from bit 7 down to bit 0, uppercase when a flag is set and lowercase
    /// when clear. For example, F=0x41 (Z and C set) gives sZpxhynC. PV is written with the letter
    /// P.
    /// </summary>
    internal void AppendTo(TextWriter writer)
    {
        WriteFlag(writer, S, 'S', 's');
        WriteFlag(writer, Z, 'Z', 'z');
        WriteFlag(writer, PV, 'P', 'p');
        WriteFlag(writer, X, 'X', 'x');
        WriteFlag(writer, H, 'H', 'h');
        WriteFlag(writer, Y, 'Y', 'y');
        WriteFlag(writer, N, 'N', 'n');
        WriteFlag(writer, C, 'C', 'c');
    }

    private static void WriteFlag(TextWriter writer, bool flag, char set, char reset)
    {
        writer.Write(flag ? set : reset);
    }

    /// <summary>
    /// Each method takes F as an int and returns it with a flag raised. The one-argument forms only
    /// OR the mask in, and the two-argument forms raise or clear the flag by value.
    /// </summary>
    public static class Set
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int C(int f)
        {
            return f | Masks.C;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int C(int f, bool value)
        {
            // Clearing ANDs with a byte-wide complement, which also drops any bits above 7. With
            // f=0x1FF, value false gives 0xFE, while value true returns 0x1FF unchanged.
            return value ? f | Masks.C : f & Masks.CCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int N(int f)
        {
            return f | Masks.N;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int N(int f, bool value)
        {
            return value ? f | Masks.N : f & Masks.NCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int PV(int f)
        {
            return f | Masks.PV;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int PV(int f, bool value)
        {
            return value ? f | Masks.PV : f & Masks.PVCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int X(int f)
        {
            return f | Masks.X;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int X(int f, bool value)
        {
            return value ? f | Masks.X : f & Masks.XCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int H(int f)
        {
            return f | Masks.H;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int H(int f, bool value)
        {
            return value ? f | Masks.H : f & Masks.HCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Y(int f)
        {
            return f | Masks.Y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Y(int f, bool value)
        {
            return value ? f | Masks.Y : f & Masks.YCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Z(int f)
        {
            return f | Masks.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Z(int f, bool value)
        {
            return value ? f | Masks.Z : f & Masks.ZCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int S(int f)
        {
            return f | Masks.S;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int S(int f, bool value)
        {
            return value ? f | Masks.S : f & Masks.SCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int HN(int f)
        {
            // Raises H and N together (0b00010010).
            return f | Masks.HN;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int PVZ(int f, bool value)
        {
            // Raises or clears PV and Z as a pair (0b01000100), so they always end up equal.
            return value ? f | Masks.PVZ : f & Masks.PVZCompliment;
        }
    }

    /// <summary>
    /// Clears flags by ANDing with their complement. The result is always within 0..255 because no
    /// complement has bits above 7.
    /// </summary>
    public static class Reset
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int C(int f)
        {
            return f & Masks.CCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int N(int f)
        {
            return f & Masks.NCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int PV(int f)
        {
            return f & Masks.PVCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int X(int f)
        {
            return f & Masks.XCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int H(int f)
        {
            return f & Masks.HCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Y(int f)
        {
            return f & Masks.YCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Z(int f)
        {
            return f & Masks.ZCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int S(int f)
        {
            return f & Masks.SCompliment;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int HN(int f)
        {
            // Clears H and N together, so 0xFF becomes 0xED.
            return f & Masks.HNCompliment;
        }
    }

    /// <summary>
    /// Merges chosen bits of from into f and leaves the other bits of f as they were.
    /// </summary>
    public static class Copy
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int CopyBits(int f, int from, int mask, int maskCompliment)
        {
            // mask and maskCompliment must be exact 8-bit inverses. For XY, f=0xFF with from=0x00
            // gives 0xD7, and f=0x00 with from=0x28 gives 0x28.
            return (f & maskCompliment) | (from & mask);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int C(int f, int from)
        {
            return CopyBits(f, from, Masks.C, Masks.CCompliment);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int XY(int f, int from)
        {
            return CopyBits(f, from, Masks.XY, Masks.XYCompliment);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int SXY(int f, int from)
        {
            return CopyBits(f, from, Masks.SXY, Masks.SXYCompliment);
        }
    }

    /// <summary>
    /// Returns only the masked bits of from, with all others zero, ready to OR into a flag value.
    /// For example, SXY(0xFF) is 0xA8.
    /// </summary>
    public static class Take
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int TakeBits(int from, int mask)
        {
            return from & mask;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int S(int from)
        {
            return TakeBits(from, Masks.S);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int SXY(int from)
        {
            return TakeBits(from, Masks.SXY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int XY(int from)
        {
            return TakeBits(from, Masks.XY);
        }
    }

    /// <summary>
    /// The single-bit masks follow the F bit layout. Each complement is written out literally and
    /// must stay the bitwise inverse of its mask within one byte, since Set, Reset and Copy rely on
    /// it.
    /// </summary>
    public static class Masks
    {
        public const byte C = 0b00000001; // ...and compliment.
        public const byte CCompliment = 0b11111110;
        public const byte N = 0b00000010; // ...and compliment.
        public const byte NCompliment = 0b11111101;
        public const byte PV = 0b00000100; // ...and compliment.
        public const byte PVCompliment = 0b11111011;
        public const byte X = 0b00001000; // ...and compliment.
        public const byte XCompliment = 0b11110111;
        public const byte H = 0b00010000; // ...and compliment.
        public const byte HCompliment = 0b11101111;
        public const byte Y = 0b00100000; // ...and compliment.
        public const byte YCompliment = 0b11011111;
        public const byte Z = 0b01000000; // ...and compliment.
        public const byte ZCompliment = 0b10111111;
        public const byte S = 0b10000000; // ...and compliment.
        public const byte SCompliment = 0b01111111;

        // Common masks:

        public const byte HN = H | N; // ...and compliment.
        /// <summary>
        /// Inverse of H|N, 0b00010010.
        /// </summary>
        public const byte HNCompliment = 0b11101101;
        public const byte PVZ = PV | Z; // ...and compliment.
        /// <summary>
        /// Inverse of PV|Z, 0b01000100.
        /// </summary>
        public const byte PVZCompliment = 0b10111011;
        public const byte SXY = S | X | Y; // ...and compliment.
        /// <summary>
        /// Inverse of S|X|Y, 0b10101000.
        /// </summary>
        public const byte SXYCompliment = 0b01010111;
        public const byte XY = X | Y; // ...and compliment.
        /// <summary>
        /// Inverse of X|Y, 0b00101000.
        /// </summary>
        public const byte XYCompliment = 0b11010111;
    }
}
