namespace TordeBex.OakIO.ZXSpectrum.Recording.Rzx;

public abstract class RzxBlock;

/// <summary>
/// The program that wrote the file and its version.
/// </summary>
public sealed class RzxCreatorBlock(string creator, ushort majorVersion, ushort minorVersion) : RzxBlock
{
    public string Creator { get; } = creator;

    public ushort MajorVersion { get; } = majorVersion;

    public ushort MinorVersion { get; } = minorVersion;
}

/// <summary>
/// The machine state the recording starts from, as a snapshot file of the given extension.
/// </summary>
public sealed class RzxSnapshotBlock(string extension, byte[] snapshotData) : RzxBlock
{
    public string Extension { get; } = extension;

    public IReadOnlyList<byte> SnapshotData { get; } = snapshotData;
}

/// <summary>
/// The port reads of each frame.
/// </summary>
public sealed class RzxInputRecordingBlock(IReadOnlyList<RzxInputFrame> frames) : RzxBlock
{
    public IReadOnlyList<RzxInputFrame> Frames { get; } = frames;
}

/// <summary>
/// One frame: the opcode fetches it ran and the values its port reads returned, or the previous
/// frame's values again.
/// </summary>
public sealed class RzxInputFrame(ushort fetchCount, byte[] inputReads, bool repeatsPreviousInputReads = false)
{
    public ushort FetchCount { get; } = fetchCount;

    public IReadOnlyList<byte> InputReads { get; } = inputReads;

    public bool RepeatsPreviousInputReads { get; } = repeatsPreviousInputReads;
}
