/*
 * Subclasses supply the 16-bit pairs and special registers. The 8-bit halves are derived from the
 * pairs here. Each byte write reads the pair, replaces one half and writes the whole pair back.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

public abstract class Z80Registers
{
    private protected Z80Registers(Z80ShadowRegisters shadow)
    {
        Shadow = shadow;
    }

    public abstract ushort AF { get; set; }

    public abstract ushort BC { get; set; }

    public abstract ushort DE { get; set; }

    public abstract ushort HL { get; set; }

    public abstract ushort IX { get; set; }

    public abstract ushort IY { get; set; }

    public abstract ushort SP { get; set; }

    public abstract ushort PC { get; set; }

    public abstract ushort WZ { get; set; }

    public abstract byte I { get; set; }

    public abstract byte R { get; set; }

    public abstract byte Q { get; set; }

    /// <summary>
    /// Set once at construction, so the same shadow object is returned every time.
    /// </summary>
    public Z80ShadowRegisters Shadow { get; }

    /// <summary>
    /// The high byte of a pair is the first-named register, A in AF, and the low byte is the
    /// second, F.
    /// </summary>
    public byte A { get => GetHighByte(AF); set => AF = SetHighByte(AF, value); }

    public byte F { get => GetLowByte(AF); set => AF = SetLowByte(AF, value); }

    public byte B { get => GetHighByte(BC); set => BC = SetHighByte(BC, value); }

    public byte C { get => GetLowByte(BC); set => BC = SetLowByte(BC, value); }

    public byte D { get => GetHighByte(DE); set => DE = SetHighByte(DE, value); }

    public byte E { get => GetLowByte(DE); set => DE = SetLowByte(DE, value); }

    public byte H { get => GetHighByte(HL); set => HL = SetHighByte(HL, value); }

    public byte L { get => GetLowByte(HL); set => HL = SetLowByte(HL, value); }

    public byte IXH { get => GetHighByte(IX); set => IX = SetHighByte(IX, value); }

    public byte IXL { get => GetLowByte(IX); set => IX = SetLowByte(IX, value); }

    public byte IYH { get => GetHighByte(IY); set => IY = SetHighByte(IY, value); }

    public byte IYL { get => GetLowByte(IY); set => IY = SetLowByte(IY, value); }

    /// <summary>
    /// Returns the upper byte: 0xABCD gives 0xAB.
    /// </summary>
    private static byte GetHighByte(ushort value) => (byte)(value >> 8);

    /// <summary>
    /// Returns the lower byte: 0xABCD gives 0xCD.
    /// </summary>
    private static byte GetLowByte(ushort value) => (byte)(value & 0xff);

    /// <summary>
    /// Keeps the low byte and replaces the high one. For example, SetHighByte(0xABCD, 0x12) gives
    /// 0x12CD.
    /// </summary>
    private static ushort SetHighByte(ushort value, byte highByte) => (ushort)((value & 0x00ff) | (highByte << 8));

    /// <summary>
    /// Keeps the high byte and replaces the low one. For example, SetLowByte(0xABCD, 0x12) gives
    /// 0xAB12.
    /// </summary>
    private static ushort SetLowByte(ushort value, byte lowByte) => (ushort)((value & 0xff00) | lowByte);
}
