namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

/// <summary>
/// Records a screen and its audio as a single synchronised stream.
/// </summary>
/// <remarks>
/// Used for formats that multiplex screen images and audio samples into one container file (for example an MP4), so
/// that the two streams are guaranteed to be written in the same order and can be kept in sync. The writes are
/// invoked from the emulation thread in the following order within each frame:
/// <c>WriteImage</c> then <c>WriteSample</c> for each audio sample produced during the frame, and finally
/// <c>Stop</c> once when the emulation run completes.
/// </remarks>
public interface IVideoWithSoundRecorder
{
    /// <summary>
    /// Starts the recording.
    /// </summary>
    /// <param name="width">Width of the screen in pixels.</param>
    /// <param name="height">Height of the screen in pixels.</param>
    /// <param name="frameRate">The frame rate of the machine in Hertz.</param>
    /// <param name="sampleRate">The sample rate of the audio in Hz.</param>
    void Start(ushort width, ushort height, decimal frameRate, int sampleRate);

    /// <summary>
    /// Writes a single screen image.
    /// </summary>
    /// <param name="image">The pixels of the current frame. Only valid for the duration of the call.</param>
    void WriteImage(scoped ReadOnlyPixelImageView image);

    /// <summary>
    /// Writes a single audio sample.
    /// </summary>
    /// <param name="sample">The sample value from <c>-1.0</c> to <c>+1.0</c>.</param>
    void WriteSample(double sample);

    /// <summary>
    /// Completes the recording and flushes any remaining data.
    /// </summary>
    void Stop();
}
