namespace TordeBex.OakIO;

/// <summary>
/// A file read from or written in one <see cref="FileFormat"/>.
/// </summary>
public abstract class IOFile(FileFormat format)
{
    public FileFormat Format { get; } = format;

    /// <summary>
    /// Copies the file's memory image into a 64K memory. Files that hold no memory image throw.
    /// </summary>
    public virtual void LoadInto(Span<byte> memory) => throw new NotSupportedException($"{Format.FileExtension} files cannot be loaded into memory.");

    public byte[] ToByteArray()
    {
        using MemoryStream stream = new();
        Write(stream);
        return stream.ToArray();
    }

    public void Write(Stream stream) => Format.Write(this, stream);

    public void Write(string path)
    {
        using FileStream stream = File.Create(path);
        Write(stream);
    }
}
