namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording;

/// <summary>
///     Represents the base class for recording formats.
/// </summary>
public abstract class RecordingFormat : OakAsm.IO.FileFormat
{
    /// <inheritdoc />
    protected RecordingFormat(string fileExtension)
        : base(fileExtension)
    {
    }

    /// <inheritdoc />
    public sealed override RecordingFile Read(Stream stream) => ReadRecording(stream);

    /// <inheritdoc cref="Read" />
    protected abstract RecordingFile ReadRecording(Stream stream);
}

/// <summary>
///    Represents a specific type of recording format with its corresponding file type.
/// </summary>
/// <typeparam name="TFile">
///     The type of the recording file associated with this format.
/// </typeparam>
public abstract class RecordingFormat<TFile> : RecordingFormat where TFile : OakAsm.IO.IOFile
{
    /// <inheritdoc />
    protected RecordingFormat(string fileExtension)
        : base(fileExtension)
    {
    }

    /// <inheritdoc />
    public sealed override void Write(OakAsm.IO.IOFile file, Stream stream)
    {
        // The untyped Write only accepts files of this format's own type, so a different file type
        // fails before anything is written.
        if (file is not TFile directFile)
        {
            throw new ArgumentException($"Value is not of type {typeof(TFile).Name}.", nameof(file));
        }

        // Forwards to the typed overload that each concrete format supplies.
        Write(directFile, stream);
    }

    /// <inheritdoc cref="FileFormat{TFile}.Write" />
    protected abstract void Write(TFile file, Stream stream);
}
