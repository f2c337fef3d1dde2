namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

/// <summary>
/// One level held; an edge at the start only where the level differs from the one before.
/// </summary>
public sealed class PauseState : TapeState
{
    /// <summary>
    /// The 3.5 MHz clock.
    /// </summary>
    private const long TStatesPerSecond = 3_500_000;

    private readonly int duration;
    private readonly bool? initialLevel;
    private int remaining;

    public PauseState(int durationTStates, bool initialLevel) : this(durationTStates, (bool?)initialLevel)
    {
    }

    /// <summary>
    /// Holds the level the previous state ended on.
    /// </summary>
    public PauseState(TimeSpan duration) : this(ToTStates(duration), null)
    {
    }

    public PauseState(TimeSpan duration, bool initialLevel) : this(ToTStates(duration), (bool?)initialLevel)
    {
    }

    private PauseState(int duration, bool? initialLevel)
    {
        this.duration = duration;
        this.initialLevel = initialLevel;
    }

    public static PauseState OneSecond() => new(TimeSpan.FromSeconds(1), false);

    public override void Start(TapeState? previous)
    {
        base.Start(previous);
        if (initialLevel is { } level)
        {
            Signal = level;
        }

        remaining = duration;
        HasEnded = duration == 0;
    }

    public override int Advance(int tStates)
    {
        int played = Math.Min(tStates, remaining);
        remaining -= played;
        HasEnded = remaining == 0;
        return tStates - played;
    }

    private static int ToTStates(TimeSpan duration) => (int)(duration.Ticks * TStatesPerSecond / TimeSpan.TicksPerSecond);
}
