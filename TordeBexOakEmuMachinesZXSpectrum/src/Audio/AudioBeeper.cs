/*
 * Turns the beeper level, seen over elapsed T-states, into averaged audio samples at a
 * configurable rate and broadcasts them to subscribers. Each sample is the on fraction minus the
 * off fraction of its T-states, so it lies between -1 and 1. Update has a fast path for
 * single-T-state steps and a general loop that splits longer spans across sample boundaries. With
 * no subscribers, it tracks only the current level.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Audio;

public sealed class AudioBeeper : Beeper
{
    private const int DefaultSampleRate = 44_100;

    private readonly Subscription<double> subscription = new(null);

    /// <summary>
    /// Dividing this constant by samples per second gives T-states per sample. At 44,100 Hz that is
    /// about 79.37.
    /// </summary>
    private double tStatesPerSample = 3_499_991.04 / DefaultSampleRate;
    private double tStatesElapsedInSample;
    private double onTStatesInSample;
    private double offTStatesInSample;
    private int sampleRate = DefaultSampleRate;
    /// <summary>
    /// The level charged to T-states in the general path. It is refreshed from NextState or
    /// TapeSignal only after accounting, so a change takes effect from the next call.
    /// </summary>
    private bool currentState;

    public override int SampleRate
    {
        get => sampleRate;
        set
        {
            // A rate of zero or less would make T-states per sample infinite or negative.
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Sample rate must be positive.");
            }

            sampleRate = value;
            tStatesPerSample = 3_499_991.04 / value;
        }
    }

    public override event EventHandler? Resetting;

    public override IDisposable SubscribeToUpdates(Action<double> onSample) => subscription.SubscribeToUpdates(onSample);

    /// <summary>
    /// Disposing the result unsubscribes first, then stops the recorder and disposes it if it can
    /// be disposed.
    /// </summary>
    public override IDisposable Record(ISoundRecorder recorder)
    {
        recorder.Start(SampleRate);

        var sub = SubscribeToUpdates(recorder.WriteSample);
        return new Disposable(() =>
        {
            sub.Dispose();
            recorder.Stop();

            if (recorder is IDisposable disposable)
            {
                disposable.Dispose();
            }
        });
    }

    internal override void Reset()
    {
        // Handlers run before any state is cleared.
        Resetting?.Invoke(this, EventArgs.Empty);
        ResetAccumulatedSampleState();

        currentState = false;
        NextState = false;
        TapeSignal = false;
    }

    internal override void Update(int tStatesElapsed)
    {
        // Discarding the partial sample makes a later subscriber start from an empty sample
        // instead of stale time.
        if (!subscription.HasSubscribers)
        {
            currentState = NextState || TapeSignal;
            ResetAccumulatedSampleState();
            return;
        }

        // Unlike the general path, the level is refreshed before counting, so the T-state is
        // charged to the new level.
        if (tStatesElapsed == 1)
        {
            currentState = NextState || TapeSignal;
            if (currentState)
            {
                onTStatesInSample++;
            }
            else
            {
                offTStatesInSample++;
            }

            tStatesElapsedInSample += tStatesElapsed;

            // The 1e-9 margin stops floating-point rounding from leaving the total a hair under
            // the threshold and delaying the sample.
            if (tStatesElapsedInSample >= tStatesPerSample - 1e-9)
            {
                var totalTStates = onTStatesInSample + offTStatesInSample;
                // For example, 60 on and 20 off gives 0.75 - 0.25 = 0.5. All on gives 1, all off
                // gives -1.
                var averageSample = totalTStates > 0.0
                    ? onTStatesInSample / totalTStates - offTStatesInSample / totalTStates
                    : 0.0;
                subscription.Broadcast(averageSample);

                // Subtracting instead of zeroing carries the fractional overrun into the next
                // sample. For example, 80 - 79.37 leaves 0.63.
                tStatesElapsedInSample -= tStatesPerSample;
                onTStatesInSample = 0.0;
                offTStatesInSample = 0.0;
            }

            return;
        }

        // Each pass fills the current sample up to its capacity. With 79.37 per sample, 50 already
        // used and 100 elapsed, the first pass adds 29.37 and emits, and 70.63 goes into the next
        // sample. Zero or negative input skips the loop.
        var remaining = (double)tStatesElapsed;
        while (remaining > 0.0)
        {
            var capacity = tStatesPerSample - tStatesElapsedInSample;
            var toAdd = Math.Min(capacity, remaining);

            if (currentState)
            {
                onTStatesInSample += toAdd;
            }
            else
            {
                offTStatesInSample += toAdd;
            }

            tStatesElapsedInSample += toAdd;
            remaining -= toAdd;

            if (tStatesElapsedInSample >= tStatesPerSample - 1e-9)
            {
                var total = tStatesElapsedInSample;
                var average = (1.0 * onTStatesInSample / total) - (1.0 * offTStatesInSample / total);
                subscription.Broadcast(average);

                // Zeroing is exact here because toAdd was capped at the remaining capacity.
                tStatesElapsedInSample = 0.0;
                onTStatesInSample = 0.0;
                offTStatesInSample = 0.0;
            }
        }

        currentState = NextState || TapeSignal;
    }

    private void ResetAccumulatedSampleState()
    {
        tStatesElapsedInSample = 0.0;
        onTStatesInSample = 0.0;
        offTStatesInSample = 0.0;
    }
}
