/*
 * Repeats a list of tape states a set number of times, starting each state from the one before so
 * the level carries over. Start readies the first state. Advance feeds T-states through the states
 * in turn and hands leftovers to the next state. It stops when a state is still mid-play or when
 * all repetitions are done.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

/// <summary>
/// Plays the states in order, <paramref name="repetitions"/> times.
/// </summary>
public sealed class LoopState(int repetitions, List<TapeState> states) : TapeState
{
    private int repetition;
    private int index;

    public override void Start(TapeState? previous)
    {
        base.Start(previous);
        repetition = 0;
        index = 0;
        if (repetitions > 0 && states.Count > 0)
        {
            states[0].Start(previous);
            Signal = states[0].Signal;
        }
        else
        {
            HasEnded = true;
        }
    }

    public override int Advance(int tStates)
    {
        while (repetition < repetitions && states.Count > 0)
        {
            TapeState state = states[index];
            tStates = state.Advance(tStates);
            Signal = state.Signal;
            // Zero left and not ended means the state is still playing, so the loop waits; zero
            // left with HasEnded set hands over at once.
            if (tStates == 0 && !state.HasEnded)
            {
                return 0;
            }

            index++;
            if (index == states.Count)
            {
                index = 0;
                repetition++;
                if (repetition == repetitions)
                {
                    HasEnded = true;
                    break;
                }
            }

            states[index].Start(state);
            Signal = states[index].Signal;
        }

        return tStates;
    }
}
