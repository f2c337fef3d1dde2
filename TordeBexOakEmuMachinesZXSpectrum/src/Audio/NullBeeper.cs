/*
 * A beeper that discards everything. Subscribe and Record return a shared do-nothing disposable
 * and never touch the recorder. SampleRate is stored but unused.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Audio;

public sealed class NullBeeper : Beeper
{
    public override int SampleRate { get; set; }

    public override event EventHandler? Resetting;

    public override IDisposable SubscribeToUpdates(Action<double> onSample) => NullDisposable.Instance;

    public override IDisposable Record(ISoundRecorder recorder) => NullDisposable.Instance;

    internal override void Reset()
    {
    }

    internal override void Update(int tStatesElapsed)
    {
    }
}
