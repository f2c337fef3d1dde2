/*
 * Presents the emulator's registers as a live view. Each pair forwards every read and write
 * straight to the emulator and caches nothing, so values are always current and writes take effect
 * at once. The 8-bit halves from the base class reach the emulator through these pair properties.
 */
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Basic;

internal sealed class BasicZ80Registers : Z80Registers
{
    private readonly Z80Emulator z80;

    public BasicZ80Registers(Z80Emulator z80)
        : base(new BasicZ80ShadowRegisters(z80))
    {
        this.z80 = z80;
    }

    public override ushort AF { get => z80.Registers.AF; set => z80.Registers.AF = value; }

    public override ushort BC { get => z80.Registers.BC; set => z80.Registers.BC = value; }

    public override ushort DE { get => z80.Registers.DE; set => z80.Registers.DE = value; }

    public override ushort HL { get => z80.Registers.HL; set => z80.Registers.HL = value; }

    public override ushort IX { get => z80.Registers.IX; set => z80.Registers.IX = value; }
    public override ushort IY { get => z80.Registers.IY; set => z80.Registers.IY = value; }
    public override ushort SP { get => z80.Registers.SP; set => z80.Registers.SP = value; }
    public override ushort PC { get => z80.Registers.PC; set => z80.Registers.PC = value; }
    public override ushort WZ { get => z80.Registers.WZ; set => z80.Registers.WZ = value; }
    public override byte I { get => z80.Registers.I; set => z80.Registers.I = value; }
    public override byte R { get => z80.Registers.R; set => z80.Registers.R = value; }
    public override byte Q { get => z80.Registers.Q; set => z80.Registers.Q = value; }
}
