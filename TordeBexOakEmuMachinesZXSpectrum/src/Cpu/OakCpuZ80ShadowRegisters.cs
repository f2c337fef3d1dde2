/*
 * Forwards the alternate AF, BC, DE and HL pairs to an OakCpu Z80ShadowRegisters object. Reads and
 * writes go straight to it, so the emulator's view and the OakCpu core stay in step without
 * copying. OakCpuZ80Registers creates it for its base class.
 */
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Cpus.Z80;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

internal sealed class OakCpuZ80ShadowRegisters : Z80ShadowRegisters
{
    private readonly TordeBex.OakCpu.Z80.Z80ShadowRegisters shadow;

    public OakCpuZ80ShadowRegisters(TordeBex.OakCpu.Z80.Z80ShadowRegisters shadow)
    {
        this.shadow = shadow;
    }

    public override ushort AF
    {
        get => shadow.AF;
        set => shadow.AF = value;
    }

    public override ushort BC
    {
        get => shadow.BC;
        set => shadow.BC = value;
    }

    public override ushort DE
    {
        get => shadow.DE;
        set => shadow.DE = value;
    }

    public override ushort HL
    {
        get => shadow.HL;
        set => shadow.HL = value;
    }
}
