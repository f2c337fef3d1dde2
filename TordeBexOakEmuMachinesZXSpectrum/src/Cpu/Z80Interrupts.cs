/*
 * Interrupt state of a CPU back-end: flip-flops, mode, halt and the interrupt request.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

public abstract class Z80Interrupts
{
    private protected Z80Interrupts()
    {
    }

    public abstract bool IFF1 { get; set; }

    public abstract bool IFF2 { get; set; }

    public abstract byte IM { get; set; }

    public abstract bool Halted { get; set; }

    public abstract bool Interrupt { get; set; }
}
