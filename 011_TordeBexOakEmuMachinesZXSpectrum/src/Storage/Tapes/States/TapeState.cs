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
    /// Starts at the level the previous state ended on (low with none); states given an initial
    /// level set it after this.
    /// </summary>
    public virtual void Start(TapeState? previous)
    {
        Signal = previous?.Signal ?? false;
        DebugLog?.WriteLine($"{GetType().Name} started.");
    }

    /// <summary>
    /// Plays <paramref name="tStates"/> T-states and returns those left over once the state has
    /// ended; zero while it runs. A state that ends exactly returns zero, and all the T-states of
    /// the next call.
    /// </summary>
    public abstract int Advance(int tStates);
}
