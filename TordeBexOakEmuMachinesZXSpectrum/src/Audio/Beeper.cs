/*
 * Base for beeper outputs. The emulation loop sets NextState and TapeSignal and calls Update with
 * elapsed T-states. Listeners subscribe for samples or attach a recorder.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Audio;

public abstract class Beeper
{
    private protected Beeper()
    {
    }

    internal bool NextState { get; set; }

    internal bool TapeSignal { get; set; }

    public abstract int SampleRate { get; set; }

    public abstract event EventHandler Resetting;

    public abstract IDisposable SubscribeToUpdates(Action<double> onSample);

    public abstract IDisposable Record(ISoundRecorder recorder);

    internal abstract void Reset();

    internal abstract void Update(int tStatesElapsed);
}
