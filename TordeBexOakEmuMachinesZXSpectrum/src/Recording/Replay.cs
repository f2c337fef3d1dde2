namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording;

/// <summary>
///     Represents the replay of a recording.
/// </summary>
public sealed class Replay
{
    private readonly IReadOnlyList<RecordingDelta> deltas;
    private int currentDelta;
    private int framesSinceLastChange;

    /// <summary>
    ///     Initializes a new instance of the <see cref="Replay" /> class.
    /// </summary>
    /// <param name="spectrum">
    ///     The <see cref="ZXSpectrum" />.
    /// </param>
    /// <param name="deltas">
    ///     The deltas.
    /// </param>
    internal Replay(ZXSpectrum spectrum, IReadOnlyList<RecordingDelta> deltas)
    {
        Spectrum = spectrum;
        this.deltas = deltas;

        // The first delta holds the key state at the start of the recording, so it is applied when
        // the replay is created and playback continues from the second delta.
        spectrum.Keyboard.Pressed = deltas[0].Keys;
        currentDelta = 1;
    }

    /// <summary>
    ///     Gets the <see cref="ZXSpectrum" />.
    /// </summary>
    public ZXSpectrum Spectrum { get; }

    /// <summary>
    ///     Replays a single frame.
    /// </summary>
    /// <remarks>
    ///     This sets the key state in the <see cref="Spectrum" />'s keyboard and then executes on frame.
    /// </remarks>
    /// <returns>
    ///     <see langword="true" /> if there are no more frames to replay, otherwise <see langword="false" />.
    /// </returns>
    public bool ReplayFrame()
    {
        if (currentDelta >= deltas.Count)
        {
            return true;
        }

        var delta = deltas[currentDelta];
        // A delta is applied after as many unchanged frames as its frame delta states, and the
        // counter then starts again from zero.
        if (delta.FrameDelta == framesSinceLastChange)
        {
            Spectrum.Keyboard.Pressed = delta.Keys;
            currentDelta++;
            framesSinceLastChange = 0;
        }
        else
        {
            framesSinceLastChange++;
        }

        // A frame is run even when no delta is applied on it.
        Spectrum.ExecuteFrame(true);
        return false;
    }
}
