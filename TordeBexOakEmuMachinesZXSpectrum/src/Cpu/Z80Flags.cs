/*
 * Views single bits of F as booleans. Each setter reads F, sets or clears one bit and writes it
 * back, leaving the other bits as they were. Bits run from N at bit 1 up to S at bit 7, and bit 0
 * has no property here. For example, setting FlagZ when F is 0x00 gives 0x40.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

public sealed class Z80Flags
{
    private readonly Z80Registers registers;

    internal Z80Flags(Z80Registers registers)
    {
        this.registers = registers;
    }

    public bool FlagN { get => (registers.F & 0b00000010) != 0; set => registers.F = (byte)(value ? registers.F | 0b00000010 : registers.F & 0b11111101); }

    public bool FlagPV { get => (registers.F & 0b00000100) != 0; set => registers.F = (byte)(value ? registers.F | 0b00000100 : registers.F & 0b11111011); }

    public bool FlagX { get => (registers.F & 0b00001000) != 0; set => registers.F = (byte)(value ? registers.F | 0b00001000 : registers.F & 0b11110111); }

    public bool FlagH { get => (registers.F & 0b00010000) != 0; set => registers.F = (byte)(value ? registers.F | 0b00010000 : registers.F & 0b11101111); }

    public bool FlagY { get => (registers.F & 0b00100000) != 0; set => registers.F = (byte)(value ? registers.F | 0b00100000 : registers.F & 0b11011111); }

    public bool FlagZ { get => (registers.F & 0b01000000) != 0; set => registers.F = (byte)(value ? registers.F | 0b01000000 : registers.F & 0b10111111); }

    public bool FlagS { get => (registers.F & 0b10000000) != 0; set => registers.F = (byte)(value ? registers.F | 0b10000000 : registers.F & 0b01111111); }
}
