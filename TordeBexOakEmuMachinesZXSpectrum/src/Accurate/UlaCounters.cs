namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

internal sealed class UlaCounters
{
    internal int Line { get; private set; }

    internal int TStateInLine { get; private set; }

    public void Tick()
    {
        TStateInLine++;
        if (TStateInLine != UlaTiming.TStatesPerLine)
        {
            return;
        }

        TStateInLine = 0;
        Line++;

        if (Line != UlaTiming.LinesPerFrame)
        {
            return;
        }

        Line = 0;
    }

    public void Reset()
    {
        Line = 0;
        TStateInLine = 0;
    }

    public void SetTo(int tStatesInCurrentFrame)
    {
        Line = tStatesInCurrentFrame / UlaTiming.TStatesPerLine;
        TStateInLine = tStatesInCurrentFrame % UlaTiming.TStatesPerLine;
    }

    public int TStatesInCurrentFrame => Line * UlaTiming.TStatesPerLine + TStateInLine;

    public bool IsFrameStart => Line == 0 && TStateInLine == 0;

    public bool IsFinalTState => Line == 311 && TStateInLine == 223;

    public bool IsVisibleRasterStart => Line == UlaTiming.FirstVisibleLine && TStateInLine == 0;

    /// <summary>
    /// Negative on lines above FirstVisibleLine.
    /// </summary>
    public int VisibleY => Line - UlaTiming.FirstVisibleLine;

    public bool IsDisplayLine => Line is >= 64 and < 256;

    /// <summary>
    /// Negative on lines above FirstDisplayLine.
    /// </summary>
    public int DisplayY => Line - UlaTiming.FirstDisplayLine;

    public int VisibleX => TStateInLine * UlaTiming.PixelsPerTState;
}
