namespace TordeBex.OakIO.ZXSpectrum.Tape.Pzx;

/// <summary>
/// The PZXT block: format version and tape information.
/// </summary>
public sealed class PzxHeaderBlock() : PzxBlock(new PzxBlockHeader("PZXT"));

/// <summary>
/// <paramref name="Count"/> pulses of <paramref name="Duration"/> T-states each.
/// </summary>
public readonly record struct Pulse(ushort Count, uint Duration);

/// <summary>
/// PULS: a run of pulses, the level changing between them.
/// </summary>
public sealed class PulseSequenceBlock(IReadOnlyList<Pulse> pulses) : PzxBlock(new PzxBlockHeader("PULS"))
{
    public IReadOnlyList<Pulse> Pulses { get; } = pulses;
}

public sealed class DataHeader(uint bitCount, bool initialPulseLevel, ushort tail) : PzxBlockHeader("DATA")
{
    public uint BitCount { get; } = bitCount;

    public bool InitialPulseLevel { get; } = initialPulseLevel;

    /// <summary>
    /// The T-states of the pulse after the last bit.
    /// </summary>
    public ushort Tail { get; } = tail;

    /// <summary>
    /// The bits used in the last byte; zero when it is full.
    /// </summary>
    public uint ExtraBits => BitCount % 8;
}

/// <summary>
/// DATA: bits, most significant first, each played as the zero or one pulse sequence.
/// </summary>
public sealed class DataBlock(DataHeader header, ushort[] zeroBitPulseSequence, ushort[] oneBitPulseSequence, byte[] dataStream) : PzxBlock<DataHeader>(header)
{
    public IReadOnlyList<ushort> ZeroBitPulseSequence { get; } = zeroBitPulseSequence;

    public IReadOnlyList<ushort> OneBitPulseSequence { get; } = oneBitPulseSequence;

    public IReadOnlyList<byte> DataStream { get; } = dataStream;
}

public sealed class PauseHeader(uint duration, bool initialPulseLevel) : PzxBlockHeader("PAUS")
{
    /// <summary>
    /// T-states.
    /// </summary>
    public uint Duration { get; } = duration;

    public bool InitialPulseLevel { get; } = initialPulseLevel;
}

/// <summary>
/// PAUS: one level held for a time.
/// </summary>
public sealed class PauseBlock(PauseHeader header) : PzxBlock<PauseHeader>(header);

public sealed class BrowsePointBlock() : PzxBlock(new PzxBlockHeader("BRWS"));

/// <summary>
/// STOP: the tape stops here (flag 1: on a 48K machine only).
/// </summary>
public sealed class StopBlock() : PzxBlock(new PzxBlockHeader("STOP"));
