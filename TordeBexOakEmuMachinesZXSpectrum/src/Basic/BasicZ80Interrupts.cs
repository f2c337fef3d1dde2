/*
 * Exposes the emulator's interrupt flip-flops, mode and halt state as live forwarding properties.
 * Reading Interrupt shows whether an interrupt is queued.
 */
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Basic;

internal sealed class BasicZ80Interrupts : Z80Interrupts
{
    private readonly Z80Emulator z80;

    public BasicZ80Interrupts(Z80Emulator z80)
    {
        this.z80 = z80;
    }

    public override bool IFF1 { get => z80.Interrupts.IFF1; set => z80.Interrupts.IFF1 = value; }

    public override bool IFF2 { get => z80.Interrupts.IFF2; set => z80.Interrupts.IFF2 = value; }

    /// <summary>
    /// The mode is converted between a byte and the emulator's InterruptMode enum in both
    /// directions.
    /// </summary>
    public override byte IM { get => (byte)z80.Interrupts.IM; set => z80.Interrupts.IM = (InterruptMode)value; }

    public override bool Halted { get => z80.IsHalted; set => z80.IsHalted = value; }

    public override bool Interrupt
    {
        get => z80.Interrupts.InterruptQueued;
        set
        {
            // Only true triggers an interrupt. Setting false leaves any queued interrupt in place.
            if (value)
            {
                z80.Interrupts.TriggerInterrupt();
            }
        }
    }
}
