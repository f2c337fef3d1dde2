/*
 * Adapts the emulator's abstract Z80 interrupt state to an OakCpu Z80Interrupts object. IFF1,
 * IFF2, IM and Halted read and write that object directly, so both views share one live state.
 * Subclasses such as FastZ80Interrupts supply the Interrupt property.
 */
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Cpus.Z80;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

internal abstract class OakCpuZ80Interrupts : Z80Interrupts
{
    private readonly TordeBex.OakCpu.Z80.Z80Interrupts interrupts;

    protected OakCpuZ80Interrupts(TordeBex.OakCpu.Z80.Z80Interrupts interrupts)
    {
        this.interrupts = interrupts;
    }

    public override bool IFF1
    {
        get => interrupts.IFF1;
        set => interrupts.IFF1 = value;
    }

    public override bool IFF2
    {
        get => interrupts.IFF2;
        set => interrupts.IFF2 = value;
    }

    public override byte IM
    {
        get => interrupts.IM;
        set => interrupts.IM = value;
    }

    public override bool Halted
    {
        get => interrupts.Halted;
        set => interrupts.Halted = value;
    }
}
