/*
 * Runs a Spectrum on a Z80Emulator with the ROM mapped at the bottom of memory and ULA input and
 * output devices attached. A frame raises an interrupt, then steps instructions until its T-state
 * budget is used. With output enabled, the screen, tape player and beeper are advanced after every
 * step. With output off, only the CPU runs.
 */
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Basic;

internal sealed class BasicZXSpectrum : ZXSpectrum
{
    private readonly Z80Emulator z80;

    /// <summary>
    /// 0x0000 to 0x3FFF marks the first 16,384 bytes as ROM.
    /// </summary>
    internal BasicZXSpectrum(ZXSpectrumOptions options)
        : this(options, new Z80Emulator { Memory = { RomArea = (0x0000, 0x3FFF) } }, true)
    {
    }

    private BasicZXSpectrum(ZXSpectrumOptions options, Z80Emulator z80, bool loadRom)
        : base(options, new BasicZ80(z80), z80.Memory, loadRom)
    {
        this.z80 = z80;

        this.z80.IO.AddDevice(new UlaInputDevice(this));
        // Output through this device sets the screen border colour.
        this.z80.IO.AddDevice(new UlaOutputDevice(this, colour => Screen.Border = colour));
    }

    public override EmulatorType Type => EmulatorType.Basic;

    public override void Reset()
    {
        // The emulator is reset before the base machine state.
        z80.Reset();
        base.Reset();
    }

    public override ExecutionResult ExecuteFrame()
    {
        if (DisableOutput)
        {
            // The frame interrupt is requested before any instruction runs in both paths.
            Cpu.Interrupts.Interrupt = true;
            return RunWithoutOutput(TStatesPerFrame);
        }

        Screen.StartFrame(this);

        Cpu.Interrupts.Interrupt = true;
        return RunWithOutput(TStatesPerFrame);
    }

    public override ExecutionResult Run(ulong minimumTStates)
    {
        if (!DisableOutput)
        {
            return RunWithOutput(minimumTStates);
        }

        return RunWithoutOutput(minimumTStates);
    }

    private ExecutionResult RunWithOutput(ulong minimumTStates)
    {
        // The limit is checked only between steps, so the last instruction can overshoot. For
        // example, a limit of 100 reached at 98 by a 4-T-state instruction ends at 102, and the
        // next call starts from 102.
        var tStateLimit = z80.TStates + minimumTStates;

        while (z80.TStates < tStateLimit)
        {
            var result = z80.Step(out var tStates);

            Screen.Render(this, tStates);
            TapePlayer.Update(tStates);
            Beeper.Update(tStates);

            // Screen, tape and beeper are updated for the step even when it stopped on a
            // breakpoint.
            if (!result)
            {
                return ExecutionResult.BreakpointStop;
            }
        }

        return ExecutionResult.Completed;
    }

    private ExecutionResult RunWithoutOutput(ulong minimumTStates)
    {
        var tStateLimit = z80.TStates + minimumTStates;

        while (z80.TStates < tStateLimit)
        {
            var result = z80.Step(out _);

            if (!result)
            {
                return ExecutionResult.BreakpointStop;
            }
        }

        return ExecutionResult.Completed;
    }
}
