using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;
using TordeBex.OakIO.ZXSpectrum.Tape;
using System;
using TapeFile = TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Tape;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage;

/// <summary>
/// Plays an inserted tape into the beeper's tape signal while the emulated ROM is loading.
/// </summary>
public sealed class TapePlayer(ZXSpectrum spectrum)
{
    private IDisposable? breakpoint;

    public ZXSpectrum Spectrum { get; } = spectrum;

    private TapeFile? tape;

    public TapeFile? Tape
    {
        get => tape;
        private set
        {
            if (value == null)
            {
                // Setting null disposes the breakpoint but does not clear the field, so a later
                // tape keeps its old reference.
                breakpoint!.Dispose();
                tape = null;
                return;
            }

            tape = value;
            // The breakpoint on ROM address 0x556 starts playback; it is registered once and kept
            // across later tapes.
            breakpoint ??= Spectrum.Cpu.Breakpoints.Register(Rom.LD_BYTES, Start);
        }
    }

    /// <summary>
    /// Stops a tape still playing, so the ROM's LD-BYTES breakpoint starts the new one.
    /// </summary>
    public void InsertTape(ZXSpectrumTapeFile file)
    {
        Stop();
        Tape = TapeFile.Create(file);
    }

    public bool Signal { get; private set; }

    public bool IsPlaying { get; private set; }

    public void Start()
    {
        if (IsPlaying || Tape == null)
        {
            return;
        }

        // Playback starts only with a tape present, so Update can read Tape without a null check.
        Tape.Start();
        IsPlaying = true;
    }

    public void Stop()
    {
        IsPlaying = false;
        Signal = false;
        Spectrum.Beeper.TapeSignal = Signal;
    }

    /// <summary>
    /// Advances the tape by the same T-states the CPU ran, keeping the signal in time with the code
    /// reading it.
    /// </summary>
    public void Update(int tStatesElapsed)
    {
        if (!IsPlaying)
        {
            return;
        }

        Signal = Tape!.Advance(tStatesElapsed);
        Spectrum.Beeper.TapeSignal = Signal;
    }
}
