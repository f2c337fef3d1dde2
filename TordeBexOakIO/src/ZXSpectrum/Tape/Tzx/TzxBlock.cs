namespace TordeBex.OakIO.ZXSpectrum.Tape.Tzx;

/// <summary>
/// The TZX block IDs read here.
/// </summary>
public enum TzxBlockType : byte
{
    StandardSpeedData = 0x10,
    TurboSpeedData = 0x11,
    PureTone = 0x12,
    PulseSequence = 0x13,
    PureData = 0x14,
    Pause = 0x20,
    GroupStart = 0x21,
    GroupEnd = 0x22,
    LoopStart = 0x24,
    LoopEnd = 0x25,
    StopTheTapeIf48K = 0x2A,
    TextDescription = 0x30,
    ArchiveInfo = 0x32
}

/// <summary>
/// The fixed fields of a block; blocks with none have just their type.
/// </summary>
public class TzxBlockHeader(TzxBlockType type)
{
    public TzxBlockType Type { get; } = type;
}

public abstract class TzxBlock(TzxBlockHeader header)
{
    public TzxBlockHeader Header { get; } = header;
}

public abstract class TzxBlock<THeader>(THeader header) : TzxBlock(header) where THeader : TzxBlockHeader
{
    public new THeader Header => (THeader)base.Header;
}
