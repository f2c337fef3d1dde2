using TordeBex.OakAsm.IO.ZXSpectrum;
using TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording;

/// <summary>
///     Represents a recording.
/// </summary>
public sealed class ZXSpectrumRecording
{
    private readonly List<RecordingDelta> deltas = [];

    private int framesSinceLastChange;
    private Keys currentKeys;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ZXSpectrumRecording" /> class.
    /// </summary>
    /// <param name="spectrum">
    ///     The <see cref="ZXSpectrum" />.
    /// </param>
    internal ZXSpectrumRecording(ZXSpectrum spectrum)
    {
        // The snapshot is taken before any frames are recorded, so the deltas replay from this
        // state.
        InitialState = spectrum.GetZ80SnapshotV2();

        currentKeys = spectrum.Keyboard.Pressed;
        // The first delta has a frame delta of zero and holds the keys pressed at the start.
        deltas.Add(new RecordingDelta(0, currentKeys));
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ZXSpectrumRecording" /> class.
    /// </summary>
    /// <param name="initialState">
    ///     The <see cref="SnapshotFile" /> containing the initial state of the machine.
    /// </param>
    /// <param name="deltas">
    ///     The changes in <see cref="RecordingDelta" />s.
    /// </param>
    internal ZXSpectrumRecording(SnapshotFile initialState, IEnumerable<RecordingDelta> deltas)
    {
        InitialState = initialState;
        this.deltas = deltas.ToList();
    }

    /// <summary>
    ///     Gets the initial state of the machine as a <see cref="SnapshotFile" />.
    /// </summary>
    public SnapshotFile InitialState { get; }

    /// <summary>
    ///     Gets the changes in <see cref="RecordingDelta" />s.
    /// </summary>
    public IReadOnlyList<RecordingDelta> Deltas => deltas;

    /// <summary>
    ///     Records a frame.
    /// </summary>
    /// <remarks>
    ///     If <paramref name="keys" /> differs from last time a new delta is added, otherwise the frame information is
    ///     simply increased.
    /// </remarks>
    /// <param name="keys">
    ///     The keys that are currently pressed.
    /// </param>
    public void RecordFrame(Keys keys)
    {
        // The counter goes up before the comparison, so a change seen on the first recorded frame
        // is stored with a frame delta of one.
        framesSinceLastChange++;

        if (keys == currentKeys)
        {
            return;
        }

        // Only key changes are stored; frames with unchanged keys just add to the count for the
        // next delta.
        deltas.Add(new RecordingDelta(framesSinceLastChange, keys));
        framesSinceLastChange = 0;
        currentKeys = keys;
    }

    /// <summary>
    ///     Saves the current recording to an oer file.
    /// </summary>
    /// <param name="filePath">
    ///     The path of the file to save.
    /// </param>
    public void SaveOer(string filePath) => OerFile.Create(this).Write(filePath, false);
}
