namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

/// <summary>
/// Encodes screen images produced by a ZX Spectrum machine during playback.
/// </summary>
/// <remarks>
/// Implementations are attached after construction via <see cref="ZXSpectrumMachine.ScreenRecorder"/> and are invoked
/// from the emulation thread once per frame when the emulator publishes a new frame.
/// </remarks>
public interface IScreenRecorder
{
    /// <summary>
    /// Starts the recording.
    /// </summary>
    /// <param name="width">Width of the screen in pixels.</param>
    /// <param name="height">Height of the screen in pixels.</param>
    /// <param name="frameRate">The frame rate of the machine in Hertz.</param>
    void Start(ushort width, ushort height, decimal frameRate);

    /// <summary>
    /// Writes a single screen image.
    /// </summary>
    /// <param name="image">The pixels of the current frame. Only valid for the duration of the call.</param>
    void WriteImage(scoped ReadOnlyPixelImageView image);

    /// <summary>
    /// Completes the recording and flushes any remaining data.
    /// </summary>
    void Stop();
}
