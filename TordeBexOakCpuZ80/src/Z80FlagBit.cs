namespace TordeBex.OakCpu.Z80;

/// <summary>
/// The bits of the Z80 F register. X and Y are the undocumented bits 3 and 5.
/// </summary>
internal static class Z80FlagBit
{
    public const int C = 0x01;
    public const int PV = 0x04;
    public const int X = 0x08;
    public const int H = 0x10;
    public const int Y = 0x20;
    public const int Z = 0x40;
    public const int S = 0x80;
}
