namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

/// <summary>
/// One stretch of the tape signal.
/// </summary>
public abstract class TapeState
{
    public TextWriter? DebugLog { get; set; }

    /// <summary>
    /// The signal level now.
    /// </summary>
    public bool Signal { get; protected set; }

    /// <summary>
    /// Whether the state has played all its time, so that a state ending exactly at the end of an
    /// <see cref="Advance"/> hands over at once.
    /// </summary>
    public bool HasEnded { get; protected set; }

    /// <summary>
    /// Starts at the level the previous state ended on (low with none); states given an initial
    /// level set it after this.
    /// </summary>
    public virtual void Start(TapeState? previous)
    {
        Signal = previous?.Signal ?? false;
        HasEnded = false;
        DebugLog?.WriteLine($"{GetType().Name} started.");
    }

    /// <summary>
    /// Plays <paramref name="tStates"/> T-states and returns those left over once the state has
    /// ended; zero while it runs or when it ends exactly.
    /// </summary>
    public abstract int Advance(int tStates);
}
