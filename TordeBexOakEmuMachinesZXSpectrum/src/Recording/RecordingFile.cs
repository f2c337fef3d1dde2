using TordeBex.OakAsm.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording;

/// <summary>
///     Represents base class for OEmu recording files.
/// </summary>
public abstract class RecordingFile : IOFile
{
    /// <inheritdoc />
    public new RecordingFormat Format => (RecordingFormat)base.Format;

    /// <summary>
    ///     Gets the <see cref="ZXSpectrumRecording" />.
    /// </summary>
    /// <returns>
    ///     The <see cref="ZXSpectrumRecording" />.
    /// </returns>
    public abstract ZXSpectrumRecording ToRecording();

    /// <summary>
    ///     Initializes a new instance of the <see cref="RecordingFile" /> class.
    /// </summary>
    /// <param name="format">
    ///     The <see cref="RecordingFormat" />.
    /// </param>
    private protected RecordingFile(RecordingFormat format)
        : base(format)
    {
    }
}
