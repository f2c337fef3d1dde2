/*
 * Runs one ULA T-state per Step. It starts a screen frame at the first visible line, captures the
 * display fetch, outputs a pixel, and ends the frame on the final T-state. It then keeps a 32-tick
 * interrupt pulse, drives the Z80 INT line, steps the Z80 and ticks the raster counters. The
 * counters must match z80.TStatesInCurrentFrame, so they are set from it at construction and after
 * a restore. Port reads fall back to the floating bus, and FE writes change the border both
 * immediately and at a timed point in the frame.
 */
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

internal sealed class Ula
{
    internal const int SerializedSize = 155;

    /// <summary>
    /// This counts Step calls. It is decremented after z80.Step, so a pulse set on tick k is seen
    /// by the Z80 on ticks k through k+31.
    /// </summary>
    private const int InterruptPulseLength = 32;

    private readonly AccurateZXSpectrum spectrum;
    private readonly ContendedZ80StepEmulator z80;
    private readonly UlaCounters counters;
    private readonly UlaVideo video;
    private readonly FloatingBus floatingBus;
    private readonly Screen.AccurateScreen accurateScreen;
    private readonly UlaInputDevice ulaInputDevice;
    private readonly UlaOutputDevice ulaOutputDevice;
    private int interruptPulseRemaining;

    internal Ula(AccurateZXSpectrum spectrum, ContendedZ80StepEmulator z80, Memory memory)
    {
        counters = new UlaCounters();
        this.spectrum = spectrum;
        this.z80 = z80;
        video = new UlaVideo(memory);
        floatingBus = new FloatingBus(memory.ReadByte);
        accurateScreen = (Screen.AccurateScreen)spectrum.Screen;
        ulaInputDevice = new UlaInputDevice(spectrum);
        ulaOutputDevice = new UlaOutputDevice(spectrum, ApplyFEBorderWrite);

        counters.SetTo(z80.TStatesInCurrentFrame);
    }

    public ActionRequired Step()
    {
        if (counters.IsVisibleRasterStart)
        {
            video.StartFrame((PixelColour)accurateScreen.Border);
            accurateScreen.StartFrame(spectrum);
        }

        video.CaptureDisplayFetch(counters);
        video.OutputTState(counters, accurateScreen.MutableImage, accurateScreen.Flash);
        if (counters.IsFinalTState)
        {
            video.EndFrame();
        }

        // A new pulse starts only when none is running.
        if (interruptPulseRemaining == 0 && ShouldStartInterruptPulse())
        {
            interruptPulseRemaining = InterruptPulseLength;
        }

        // INT is asserted while either the external interrupt line or the ULA pulse is active.
        z80.Interrupts.Interrupt = ((AccurateZ80Interrupts)spectrum.Cpu.Interrupts).InterruptLine || interruptPulseRemaining != 0;
        ActionRequired actionRequired = z80.Step();

        if (interruptPulseRemaining != 0)
        {
            interruptPulseRemaining--;
        }

        counters.Tick();
        return actionRequired;
    }

    internal void Reset()
    {
        interruptPulseRemaining = 0;
        counters.Reset();
        video.Reset();
    }

    internal void WritePort(ushort port, byte value)
    {
        if (ulaOutputDevice.CanHandle(port))
        {
            ulaOutputDevice.Write(port, value);
        }
    }

    internal byte ReadPort(ushort port)
    {
        if (ulaInputDevice.CanHandle(port))
        {
            return ulaInputDevice.Read(port);
        }

        return floatingBus.Read(z80.TStatesInCurrentFrame);
    }

    /// <summary>
    /// Passed to the output device as its border callback. The new border is stored at once and
    /// queued for video at the current frame T-state.
    /// </summary>
    internal void ApplyFEBorderWrite(Colour colour)
    {
        spectrum.Screen.Border = colour;
        video.QueueBorderChange(z80.TStatesInCurrentFrame, colour);
    }

    /// <summary>
    /// A pulse started on the final T-state is still running at the next frame start, so the
    /// frame-start trigger is skipped there and only one pulse is produced.
    /// </summary>
    private bool ShouldStartInterruptPulse()
    {
        if (counters.IsFrameStart)
        {
            return true;
        }

        if (!counters.IsFinalTState)
        {
            return false;
        }

        return z80 is not null && z80.PendingDelay == 0 && !z80.HasPendingAction;
    }

    internal void Serialize<TWriter>(ref TWriter writer)
        where TWriter : IBinaryWriter, allows ref struct
    {
        writer.Write((uint)interruptPulseRemaining);
        video.Serialize(ref writer);
    }

    /// <summary>
    /// Fields are read in the order Serialize wrote them.
    /// </summary>
    internal void Restore<TReader>(ref TReader reader)
        where TReader : IBinaryReader, allows ref struct
    {
        interruptPulseRemaining = checked((int)reader.ReadUInt32());
        video.Restore(ref reader);

        // UlaCounters is derived from TStatesInCurrentFrame, so there is no need for it to serialize its position, but it should be set from the now-restored TStatesInCurrentFrame.
        counters.SetTo(z80.TStatesInCurrentFrame);
    }
}
