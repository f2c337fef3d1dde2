namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

/// <summary>
/// Timing offsets for the ZX Spectrum display.
/// </summary>
internal static class UlaTiming
{
    /// <summary>
    /// Two screen pixels are generated per T-state.
    /// </summary>
    internal const int PixelsPerTState = 2;

    /// <summary>
    /// T-states per ULA line.
    /// </summary>
    internal const int TStatesPerLine = 224;

    /// <summary>
    /// Lines per PAL frame.
    /// </summary>
    internal const int LinesPerFrame = 312;

    /// <summary>
    /// T-states per frame.
    /// </summary>
    internal const int TStatesPerFrame = 69888;

    /// <summary>
    /// First visible line in the current-frame ULA timeline.
    /// </summary>
    internal const int FirstVisibleLine = 16;

    /// <summary>
    /// First visible ULA T-state in the current-frame timeline.
    /// </summary>
    internal const int VisibleStartTState = FirstVisibleLine * TStatesPerLine;

    /// <summary>
    /// First visible line of the display proper.
    /// </summary>
    internal const int FirstDisplayLine = 64;

    /// <summary>
    /// First T-state of the display proper.
    /// </summary>
    internal const int DisplayStartTState = FirstDisplayLine * TStatesPerLine;

    /// <summary>
    /// Number of display-proper lines.
    /// </summary>
    internal const int DisplayLines = 192;

    /// <summary>
    /// Offset of the first display fetch within a display line.
    /// </summary>
    internal const int DisplayFetchTStateInLine = 2;

    /// <summary>
    /// The 128 fetch cycles per display line.
    /// </summary>
    internal const int DisplayFetchTStatesPerLine = 128;
}
