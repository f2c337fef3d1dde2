namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

/// <summary>
/// Type of <see cref="ScreenRenderer"/> to render the screen.
/// </summary>
public enum ScreenType : byte
{
    /// <summary>
    /// Renders a whole frame at a time in a single batch at the end of each frame. Enables a higher frame rate.
    /// </summary>
    Fast,

    /// <summary>
    /// Renders the screen incrementally as the frame progresses, only publishing at the end of the frame. More accurate
    /// for software that updates the screen while it is being drawn.
    /// </summary>
    Accurate
}
