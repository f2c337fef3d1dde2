/*
 * Queues maskable interrupts for the fast CPU and feeds them to the OakCpu core one step at a
 * time. Setting Interrupt true queues a request only while IFF1 is set. Apply runs before each
 * instruction: it copies the queued value to the core's interrupt line and then clears the queue.
 * A request therefore lasts one step unless it is set again.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Fast;

internal sealed class FastZ80Interrupts : OakCpuZ80Interrupts
{
    private readonly Z80InstructionEmulator z80;
    /// <summary>
    /// The last value written to the core's line, so Apply writes only when the value changes.
    /// </summary>
    private bool interruptLine;

    internal FastZ80Interrupts(Z80InstructionEmulator z80)
        : base(z80.Interrupts)
    {
        this.z80 = z80;
    }

    internal bool IsQueued { get; private set; }

    public override bool Interrupt
    {
        get => IsQueued;
        set
        {
            // Clearing the request also drops the core's line at once.
            if (!value)
            {
                RestoreInterruptQueued(false);
                return;
            }

            if (IFF1)
            {
                IsQueued = true;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void Apply()
    {
        if (interruptLine != IsQueued)
        {
            z80.Interrupts.Interrupt = IsQueued;
            interruptLine = IsQueued;
        }

        IsQueued = false;
    }

    internal void Reset()
    {
        RestoreInterruptQueued(false);
    }

    /// <summary>
    /// The core's line is dropped here too, so a restored queued flag takes effect at the next
    /// Apply.
    /// </summary>
    internal void RestoreInterruptQueued(bool interruptQueued)
    {
        IsQueued = interruptQueued;

        z80.Interrupts.Interrupt = false;
        interruptLine = false;
    }
}
