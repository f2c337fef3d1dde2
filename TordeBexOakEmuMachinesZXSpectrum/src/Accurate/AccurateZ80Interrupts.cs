/*
 * Keeps the interrupt line in its own property instead of passing it to the emulator. Reset clears
 * both this line and the emulator's interrupt flag.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

internal sealed class AccurateZ80Interrupts : OakCpuZ80Interrupts
{
    private ContendedZ80StepEmulator emulator;

    internal AccurateZ80Interrupts(ContendedZ80StepEmulator emulator)
        : base(emulator.Interrupts)
    {
        this.emulator = emulator;
    }

    internal bool InterruptLine { get; private set; }

    public override bool Interrupt
    {
        // Reads and writes touch only the local line, not the emulator's interrupt state.
        get => InterruptLine;
        set => InterruptLine = value;
    }

    internal void Reset()
    {
        InterruptLine = false;
        emulator.Interrupts.Interrupt = false;
    }
}
