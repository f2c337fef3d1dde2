namespace TordeBex.OakCpu.Z80;

/// <summary>
/// The masks of the bits of F, one name per bit. The instruction emulator's slices spell them in
/// several ways; the other spellings below all point here.
/// </summary>
public abstract partial class Z80Flags
{
    internal const int CPU_C = 0x01;
    internal const int CPU_N = 0x02;
    internal const int CPU_P = 0x04;
    internal const int CPU_X = 0x08;
    internal const int CPU_H = 0x10;
    internal const int CPU_Y = 0x20;
    internal const int CPU_Z = 0x40;
    internal const int CPU_S = 0x80;

    internal const int Carry = CPU_C;
    internal const int Subtract = CPU_N;
    internal const int Undocumented3 = CPU_X;
    internal const int HalfCarry = CPU_H;
    internal const int Undocumented5 = CPU_Y;
    internal const int Zero = CPU_Z;
    internal const int Sign = CPU_S;
}

/// <summary>
/// Bit numbers of the flags in F, for shifting a bool into place.
/// </summary>
internal static class Z80FlagsOffsets
{
    internal const int CPU_V = 2;
    internal const int CPU_H = 4;
    internal const int CPU_Z = 6;
}

internal static class BitMasks
{
    internal const int Flag0 = Z80Flags.CPU_C;
    internal const int Flag4 = Z80Flags.CPU_H;
    internal const int Flag7 = Z80Flags.CPU_S;
    internal const int Flags35 = Z80Flags.CPU_X | Z80Flags.CPU_Y;
}

internal static class BitNumbers
{
    internal const int Flag2 = Z80FlagsOffsets.CPU_V;
    internal const int Flag6 = Z80FlagsOffsets.CPU_Z;
}

internal enum Flag : byte
{
    N = Z80Flags.CPU_N,
    H = Z80Flags.CPU_H
}

/// <summary>
/// F as it is built up, bit by bit, before it is stored.
/// </summary>
[Flags]
internal enum Z80CpuFlags : byte
{
    None = 0
}

internal static class Z80FlagsExtensions
{
    internal static bool IsZero(this byte value) => value == 0;

    internal static int ToByteWhenSet(this bool value, int mask) => value ? mask : 0;
}
