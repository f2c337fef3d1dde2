namespace TordeBex.OakEmu.Machines.ZXSpectrum.Audio;

/// <summary>
/// Records audio samples produced by a ZX Spectrum machine during playback.
/// </summary>
/// <remarks>
/// Unlike screen recording, where a frame is only published once per frame, samples are written continuously
/// throughout each frame. Implementations are attached after construction via
/// <see cref="ZXSpectrumMachine.SoundRecorder"/> and are invoked from the emulation thread.
/// </remarks>
public interface ISoundRecorder
{
    /// <summary>
    /// Starts the recording.
    /// </summary>
    /// <param name="sampleRate">The sample rate of the audio in Hz.</param>
    void Start(int sampleRate);

    /// <summary>
    /// Writes a single audio sample.
    /// </summary>
    /// <param name="sample">
    /// The sample value from <c>-1.0</c> (speaker resting in the low state) to <c>+1.0</c> (speaker resting in the high
    /// state).
    /// </param>
    void WriteSample(double sample);

    /// <summary>
    /// Completes the recording and flushes any remaining data.
    /// </summary>
    void Stop();
}
