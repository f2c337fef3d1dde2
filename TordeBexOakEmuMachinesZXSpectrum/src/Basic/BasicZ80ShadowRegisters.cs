/*
 * Live view of the emulator's alternate register pairs. Each read or write forwards directly to
 * the emulator's shadow registers, with no local copy.
 */
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Basic;

internal sealed class BasicZ80ShadowRegisters : Z80ShadowRegisters
{
    private readonly Z80Emulator z80;

    public BasicZ80ShadowRegisters(Z80Emulator z80)
    {
        this.z80 = z80;
    }

    public override ushort AF { get => z80.Registers.Shadow.AF; set => z80.Registers.Shadow.AF = value; }

    public override ushort BC { get => z80.Registers.Shadow.BC; set => z80.Registers.Shadow.BC = value; }

    public override ushort DE { get => z80.Registers.Shadow.DE; set => z80.Registers.Shadow.DE = value; }

    public override ushort HL { get => z80.Registers.Shadow.HL; set => z80.Registers.Shadow.HL = value; }
}
