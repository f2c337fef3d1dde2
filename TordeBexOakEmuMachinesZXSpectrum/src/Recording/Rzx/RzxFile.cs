namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

/// <summary>
///     Represents an RZX file containing a <see cref="RzxHeader" /> and <see cref="RzxBlock" />s.
/// </summary>
public sealed class RzxFile : RecordingFile
{
    internal RzxFile(RzxHeader header, IReadOnlyList<RzxBlock> blocks) : base(RzxFormat.Instance)
    {
        Header = header;
        Blocks = blocks;
    }

    /// <summary>
    ///     Gets the <see cref="RzxHeader" />.
    /// </summary>
    public RzxHeader Header { get; }

    /// <summary>
    ///     Gets the <see cref="RzxBlock" />s.
    /// </summary>
    public IReadOnlyList<RzxBlock> Blocks { get; }

    /// <inheritdoc />
    public override bool TryLoadInto(Span<byte> memory) => false;

    /// <inheritdoc />
    public override ZXSpectrumRecording ToRecording() => throw new NotSupportedException();
}
