namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

/// <summary>
/// Predicts where accurate-video display-fetch beam events will arrive from absolute T-state counters.
/// </summary>
internal static class UlaFetchSchedule
{
    /// <summary>
    /// Returns the predicted display fetch for an absolute frame T-state.
    /// </summary>
    /// <param name="tStatesInCurrentFrame">Absolute T-state within the current frame.</param>
    /// <returns>The display fetch location and memory address, or null when the T-state has no display data.</returns>
    internal static DisplayFetch? GetDisplayFetchAt(int tStatesInCurrentFrame)
    {
        // Counters up to one frame past the end are folded back, so 69890 is read as T-state 2 of
        // the frame; 224 T-states make one raster line.
        tStatesInCurrentFrame = NormalizeTStatesInCurrentFrame(tStatesInCurrentFrame);
        return GetDisplayFetchAt(tStatesInCurrentFrame / UlaTiming.TStatesPerLine, tStatesInCurrentFrame % UlaTiming.TStatesPerLine);
    }

    /// <summary>
    /// Returns the predicted ULA display fetch for a beam counter position.
    /// </summary>
    /// <param name="line">Raster line within the current frame.</param>
    /// <param name="tStateInLine">T-state within the raster line.</param>
    /// <returns>
    /// The display fetch location and memory address, or null when the beam position is not a ULA display fetch.
    /// </returns>
    internal static DisplayFetch? GetDisplayFetchAt(int line, int tStateInLine)
    {
        // Only lines 64 to 255 carry display data, giving the 192 display lines.
        if (line < 64 || line >= 256)
        {
            return null;
        }

        // Display fetches start two T-states into the line and span 128 T-states, which is 16
        // groups of 8.
        var displayTState = tStateInLine - UlaTiming.DisplayFetchTStateInLine;
        if (displayTState is < 0 or >= UlaTiming.DisplayFetchTStatesPerLine)
        {
            return null;
        }

        var cpuAccessTState = displayTState % 8;
        // In each 8 T-state group only the first 4 fetch display bytes: pixel, attribute, pixel,
        // attribute.
        if (cpuAccessTState >= 4)
        {
            return null;
        }

        var displayY = line - UlaTiming.FirstDisplayLine;
        // Each group fetches two columns, so T-state 19 in the line gives group 2, step 1 and
        // column 4, an attribute.
        var displayByteX = (displayTState / 8) * 2 + (cpuAccessTState >> 1);
        var isAttribute = (cpuAccessTState & 1) != 0;
        var address = isAttribute
            ? AttributeAddress(displayY, displayByteX)
            : PixelAddress(displayY, displayByteX);
        return new DisplayFetch(displayY, displayByteX, address, isAttribute);
    }

    private static int NormalizeTStatesInCurrentFrame(int tStatesInCurrentFrame)
    {
        // Only a single frame of overrun is folded back; larger values are passed on as they are.
        return tStatesInCurrentFrame < UlaTiming.TStatesPerFrame
            ? tStatesInCurrentFrame
            : tStatesInCurrentFrame - UlaTiming.TStatesPerFrame;
    }

    private static ushort PixelAddress(int line, int x)
    {
        // The display line's bits are interleaved: for line 65 (0b01000001) the address is 0x4000
        // | 0x100 | x.
        return (ushort)(0x4000 | ((line & 0b11000000) << 5) | ((line & 0b00000111) << 8) | ((line & 0b00111000) << 2) | x);
    }

    private static ushort AttributeAddress(int line, int x)
    {
        // Attributes are stored per 8-line character row, 32 bytes each, so line 65 column 3 maps
        // to 0x5800 + 8*32 + 3.
        return (ushort)(0x5800 + ((line >> 3) * 32) + x);
    }

    /// <summary>
    /// A predicted display fetch location and memory address.
    /// </summary>
    /// <param name="DisplayY">Display line from 0 to 191.</param>
    /// <param name="DisplayByteX">Display byte column from 0 to 31.</param>
    /// <param name="Address">ROM or RAM address accurate video should have captured for this fetch.</param>
    /// <param name="IsAttribute">Whether the fetch is a pixel byte or attribute byte.</param>
    internal readonly record struct DisplayFetch(int DisplayY, int DisplayByteX, ushort Address, bool IsAttribute);
}
