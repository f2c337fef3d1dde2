/*
 * Runs a ZX Spectrum on the fast CPU. ExecuteFrame raises the interrupt and then steps whole
 * instructions until at least the requested T-states have passed. With output enabled, each
 * instruction's T-states also advance the screen, tape player and beeper. Both run loops stop
 * early on a breakpoint.
 */
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Fast;

internal sealed class FastZXSpectrum : ZXSpectrum
{
    private readonly FastZ80 z80;

    internal FastZXSpectrum(ZXSpectrumOptions options)
        : this(options, new FastZ80(), true)
    {
    }

    private FastZXSpectrum(ZXSpectrumOptions options, FastZ80 z80, bool loadRom)
        : base(options, z80, z80.Memory, loadRom)
    {
        this.z80 = z80;
        // ULA port devices are added to the CPU's IO. The output device passes border colour
        // writes to Screen.
        this.z80.IO.AddDevice(new UlaInputDevice(this));
        this.z80.IO.AddDevice(new UlaOutputDevice(this, colour => Screen.Border = colour));
    }

    public override EmulatorType Type => EmulatorType.Fast;

    public override void Reset()
    {
        z80.Reset();
        base.Reset();
    }

    public override ExecutionResult ExecuteFrame()
    {
        if (DisableOutput)
        {
            // The interrupt is queued before the first step, so Apply hands it to the core on that
            // step. With output enabled, Screen.StartFrame runs before the interrupt is queued.
            Cpu.Interrupts.Interrupt = true;
            return RunWithoutOutput(TStatesPerFrame);
        }

        Screen.StartFrame(this);
        Cpu.Interrupts.Interrupt = true;
        return RunWithOutput(TStatesPerFrame);
    }

    public override ExecutionResult Run(ulong minimumTStates) =>
        DisableOutput
            ? RunWithoutOutput(minimumTStates)
            : RunWithOutput(minimumTStates);

    private ExecutionResult RunWithOutput(ulong minimumTStates)
    {
        // The target is absolute and checked only between whole instructions, so the last one may
        // overshoot. For example, starting at 100 with 50 requested gives a target of 150; if a
        // step ends at 148, another runs and may end at 159.
        var target = z80.TStates + minimumTStates;
        while (z80.TStates < target)
        {
            var result = z80.Step(out var tStates);
            // Screen, tape and beeper are updated even on a breakpoint stop, which reports 0
            // T-states.
            Screen.Render(this, tStates);
            TapePlayer.Update(tStates);
            Beeper.Update(tStates);
            if (result == ExecutionResult.BreakpointStop)
            {
                return ExecutionResult.BreakpointStop;
            }
        }

        return ExecutionResult.Completed;
    }

    private ExecutionResult RunWithoutOutput(ulong minimumTStates)
    {
        var target = z80.TStates + minimumTStates;
        while (z80.TStates < target)
        {
            if (z80.Step(out _) == ExecutionResult.BreakpointStop)
            {
                return ExecutionResult.BreakpointStop;
            }
        }

        return ExecutionResult.Completed;
    }
}
