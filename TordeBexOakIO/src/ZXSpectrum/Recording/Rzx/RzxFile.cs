namespace TordeBex.OakIO.ZXSpectrum.Recording.Rzx;

public sealed class RzxFile(IReadOnlyList<RzxBlock> blocks) : IOFile(RzxFormat.Instance)
{
    public IReadOnlyList<RzxBlock> Blocks { get; } = blocks;

    /// <summary>
    /// The first snapshot block, where replay starts.
    /// </summary>
    public RzxSnapshotBlock? Snapshot => Blocks.OfType<RzxSnapshotBlock>().FirstOrDefault();

    public IEnumerable<RzxInputRecordingBlock> InputRecordings => Blocks.OfType<RzxInputRecordingBlock>();
}
