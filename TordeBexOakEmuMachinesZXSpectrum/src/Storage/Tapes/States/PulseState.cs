namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

/// <summary>
/// Plays pulses: each starts with an edge and holds the level for its length, so the edge that
/// ends the last pulse comes from the state after. The initial level is the level before the
/// first edge.
/// </summary>
public abstract class PulseState(bool? initialLevel) : TapeState
{
    private IEnumerator<int>? pulses;
    private int remaining;

    protected abstract IEnumerable<int> GetPulses();

    public override void Start(TapeState? previous)
    {
        base.Start(previous);
        if (initialLevel is { } level)
        {
            Signal = level;
        }

        pulses = GetPulses().GetEnumerator();
        NextPulse();
    }

    public override int Advance(int tStates)
    {
        while (!HasEnded)
        {
            if (tStates < remaining)
            {
                remaining -= tStates;
                return 0;
            }

            tStates -= remaining;
            NextPulse();
        }

        return tStates;
    }

    private void NextPulse()
    {
        while (pulses!.MoveNext())
        {
            Signal = !Signal;
            if (pulses.Current > 0)
            {
                remaining = pulses.Current;
                return;
            }
        }

        HasEnded = true;
    }
}
