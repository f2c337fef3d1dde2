namespace TordeBex.OakIO.ZXSpectrum.Tape.Pzx;

/// <summary>
/// The fixed fields of a block; blocks with none have just their type, the four-letter tag.
/// </summary>
public class PzxBlockHeader(string type)
{
    public string Type { get; } = type;
}

public abstract class PzxBlock(PzxBlockHeader header)
{
    public PzxBlockHeader Header { get; } = header;
}

public abstract class PzxBlock<THeader>(THeader header) : PzxBlock(header) where THeader : PzxBlockHeader
{
    public new THeader Header => (THeader)base.Header;
}
