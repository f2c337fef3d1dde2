namespace TordeBex.OakIO;

/// <summary>
/// Reads and writes the files of one file extension.
/// </summary>
public abstract class FileFormat(string fileExtension)
{
    public string FileExtension { get; } = fileExtension;

    public abstract IOFile Read(Stream stream);

    public abstract void Write(IOFile file, Stream stream);
}

/// <summary>
/// A <see cref="FileFormat"/> whose files are all of one type.
/// </summary>
public abstract class FileFormat<TFile>(string fileExtension) : FileFormat(fileExtension) where TFile : IOFile
{
    public abstract override TFile Read(Stream stream);

    public TFile Read(byte[] data)
    {
        using MemoryStream stream = new(data, false);
        return Read(stream);
    }

    public sealed override void Write(IOFile file, Stream stream) => Write((TFile)file, stream);

    public abstract void Write(TFile file, Stream stream);
}
