namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

/// <summary>
/// The 48K memory contention delay for each T-state of the frame. From the first contended T-state
/// each of the 192 display lines has 128 contended T-states in groups of 8 with the delays 6, 5,
/// 4, 3, 2, 1, 0, 0; lines are 224 T-states apart. Early ULAs start at 14335, late ones at 14336.
/// </summary>
internal sealed class ContentionTable
{
    private static readonly byte[] Pattern = [6, 5, 4, 3, 2, 1, 0, 0];

    internal static readonly ContentionTable EarlyTimings = new(14335);

    internal static readonly ContentionTable LateTimings = new(14336);

    private readonly byte[] delays = new byte[UlaTiming.TStatesPerFrame];

    private ContentionTable(int firstContendedTState)
    {
        for (var line = 0; line < UlaTiming.DisplayLines; line++)
        {
            for (var tState = 0; tState < UlaTiming.DisplayFetchTStatesPerLine; tState++)
            {
                delays[firstContendedTState + line * UlaTiming.TStatesPerLine + tState] = Pattern[tState % Pattern.Length];
            }
        }
    }

    /// <summary>
    /// tStatesInCurrentFrame runs from 0 to 69887, as Contention keeps it.
    /// </summary>
    public int GetContentionAt(int tStatesInCurrentFrame) => delays[tStatesInCurrentFrame];
}
