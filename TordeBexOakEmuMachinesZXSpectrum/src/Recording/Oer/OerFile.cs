namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

/// <summary>
///     Represents an Oer file containing a <see cref="OerHeader" /> and one or more <see cref="OerBlock" />s.
/// </summary>
public sealed class OerFile : RecordingFile
{
    internal OerFile(OerHeader header, params IReadOnlyList<OerBlock> blocks) : base(OerFormat.Instance)
    {
        Header = header;
        Blocks = blocks;
    }

    /// <summary>
    ///     Gets the <see cref="OerHeader" />.
    /// </summary>
    public OerHeader Header { get; }

    /// <summary>
    ///     Gets the <see cref="OerBlock" />s.
    /// </summary>
    public IReadOnlyList<OerBlock> Blocks { get; }

    /// <inheritdoc />
    public override bool TryLoadInto(Span<byte> memory) => Blocks.FirstOrDefault() is SnapshotBlock snapshotBlock && snapshotBlock.TryLoadInto(memory);

    /// <summary>
    ///     Creates an <see cref="OerFile" /> for a recording.
    /// </summary>
    /// <param name="recording">
    ///     The recording.
    /// </param>
    /// <returns>
    ///     The created <see cref="OerFile" />.
    /// </returns>
    public static OerFile Create(ZXSpectrumRecording recording)
    {
        var header = new OerHeader();
        var snapshotBlock = SnapshotBlock.Create(recording.InitialState);
        var recordingBlock = RecordingBlock.Create(recording);
        // Block order is snapshot first and recording second, the order that ToRecording requires.
        return new OerFile(header, snapshotBlock, recordingBlock);
    }

    /// <inheritdoc />
    public override ZXSpectrumRecording ToRecording()
    {
        // Only the exact layout written by Create is accepted: two blocks, snapshot then
        // recording.
        if (Blocks.Count != 2)
        {
            throw new InvalidOperationException("Expected 2 blocks.");
        }

        if (Blocks[0] is not SnapshotBlock snapshotBlock)
        {
            throw new InvalidOperationException("First block is not a snapshot block.");
        }

        if (Blocks[1] is not RecordingBlock deltasBlock)
        {
            throw new InvalidOperationException("Second block is not a recording block.");
        }

        return new ZXSpectrumRecording(snapshotBlock.SnapshotFile, deltasBlock.Deltas);
    }
}
