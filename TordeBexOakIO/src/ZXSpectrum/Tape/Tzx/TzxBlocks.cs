/*
 * Holds the parsed form of every block type TzxFormat reads: a header class for each block with
 * fixed fields, each passing its TzxBlockType up to TzxBlockHeader, and a block class that pairs
 * that header with any data bytes. Blocks whose bytes are read past, or that have no fields, build
 * a plain TzxBlockHeader in their constructor, so Header.Type is set on every block. All
 * properties are get-only and set from constructor parameters.
 */
namespace TordeBex.OakIO.ZXSpectrum.Tape.Tzx;

public sealed class StandardSpeedDataHeader(ushort pauseAfterBlockMs) : TzxBlockHeader(TzxBlockType.StandardSpeedData)
{
    /// <summary>
    /// Milliseconds to pause after the block; TzxFormat reads this word first, before the data
    /// length.
    /// </summary>
    public ushort PauseAfterBlockMs { get; } = pauseAfterBlockMs;
}

/// <summary>
/// A block as the ROM saves it: flag byte, contents and checksum, at standard timings.
/// </summary>
public sealed class StandardSpeedDataBlock(StandardSpeedDataHeader header, byte[] data) : TzxBlock<StandardSpeedDataHeader>(header)
{
    /// <summary>
    /// The bytes after the 16-bit length field, so at most 65,535; the length itself is not kept
    /// and equals Data.Length.
    /// </summary>
    public byte[] Data { get; } = data;
}

/// <summary>
/// The parameters run in the order TzxFormat reads the fields from the file. Every pulse field is a
/// ushort, so reordering them would swap timings without any compile error.
/// </summary>
public sealed class TurboSpeedDataHeader(ushort tStatesInPilotPulse,
                                         ushort tStatesInSyncFirstPulse,
                                         ushort tStatesInSyncSecondPulse,
                                         ushort tStatesInZeroBitPulse,
                                         ushort tStatesInOneBitPulse,
                                         ushort pulsesInPilotTone,
                                         byte usedBitsInLastByte,
                                         ushort pauseAfterBlockMs) : TzxBlockHeader(TzxBlockType.TurboSpeedData)
{
    public ushort TStatesInPilotPulse { get; } = tStatesInPilotPulse;

    public ushort TStatesInSyncFirstPulse { get; } = tStatesInSyncFirstPulse;

    public ushort TStatesInSyncSecondPulse { get; } = tStatesInSyncSecondPulse;

    public ushort TStatesInZeroBitPulse { get; } = tStatesInZeroBitPulse;

    public ushort TStatesInOneBitPulse { get; } = tStatesInOneBitPulse;

    public ushort PulsesInPilotTone { get; } = pulsesInPilotTone;

    /// <summary>
    /// How many bits of the last Data byte are used, stored as read with no range check.
    /// </summary>
    public byte UsedBitsInLastByte { get; } = usedBitsInLastByte;

    public ushort PauseAfterBlockMs { get; } = pauseAfterBlockMs;
}

public sealed class TurboSpeedDataBlock(TurboSpeedDataHeader header, byte[] data) : TzxBlock<TurboSpeedDataHeader>(header)
{
    /// <summary>
    /// Read with a 24-bit length, so it can hold up to 16,777,215 bytes.
    /// </summary>
    public byte[] Data { get; } = data;
}

public sealed class PureToneHeader(ushort lengthOfPulse, ushort numberOfPulses) : TzxBlockHeader(TzxBlockType.PureTone)
{
    public ushort LengthOfPulse { get; } = lengthOfPulse;

    public ushort NumberOfPulses { get; } = numberOfPulses;
}

public sealed class PureToneBlock(PureToneHeader header) : TzxBlock<PureToneHeader>(header);

/// <summary>
/// Pulses of the given lengths in T-states.
/// </summary>
public sealed class PulseSequenceBlock(IReadOnlyList<ushort> pulses) : TzxBlock(new TzxBlockHeader(TzxBlockType.PulseSequence))
{
    /// <summary>
    /// The count is read from one byte, so the list holds 0 to 255 lengths.
    /// </summary>
    public IReadOnlyList<ushort> Pulses { get; } = pulses;
}

public sealed class PureDataHeader(ushort tStatesInZeroBitPulse, ushort tStatesInOneBitPulse, byte usedBitsInLastByte, ushort pauseAfterBlockMs) : TzxBlockHeader(TzxBlockType.PureData)
{
    public ushort TStatesInZeroBitPulse { get; } = tStatesInZeroBitPulse;

    public ushort TStatesInOneBitPulse { get; } = tStatesInOneBitPulse;

    public byte UsedBitsInLastByte { get; } = usedBitsInLastByte;

    public ushort PauseAfterBlockMs { get; } = pauseAfterBlockMs;
}

public sealed class PureDataBlock(PureDataHeader header, byte[] data) : TzxBlock<PureDataHeader>(header)
{
    /// <summary>
    /// Also sized by a 24-bit length field.
    /// </summary>
    public byte[] Data { get; } = data;
}

public sealed class PauseHeader(ushort pauseMs) : TzxBlockHeader(TzxBlockType.Pause)
{
    /// <summary>
    /// Zero means stop the tape.
    /// </summary>
    public ushort PauseMs { get; } = pauseMs;

    /// <summary>
    /// Converts the stored count: 1500 gives 1.5 seconds, and the stop case, zero, gives
    /// TimeSpan.Zero.
    /// </summary>
    public TimeSpan Pause => TimeSpan.FromMilliseconds(PauseMs);
}

public sealed class PauseBlock(PauseHeader header) : TzxBlock<PauseHeader>(header);

/// <summary>
/// The group name is read past but not kept.
/// </summary>
public sealed class GroupStartBlock() : TzxBlock(new TzxBlockHeader(TzxBlockType.GroupStart));

public sealed class GroupEndBlock() : TzxBlock(new TzxBlockHeader(TzxBlockType.GroupEnd));

public sealed class LoopStartHeader(ushort numberOfRepetitions) : TzxBlockHeader(TzxBlockType.LoopStart)
{
    /// <summary>
    /// The repeat count exactly as read, zero included.
    /// </summary>
    public ushort NumberOfRepetitions { get; } = numberOfRepetitions;
}

public sealed class LoopStartBlock(LoopStartHeader header) : TzxBlock<LoopStartHeader>(header);

public sealed class LoopEndBlock() : TzxBlock(new TzxBlockHeader(TzxBlockType.LoopEnd));

/// <summary>
/// The block's four-byte length field is consumed and dropped.
/// </summary>
public sealed class StopTheTapeIf48KBlock() : TzxBlock(new TzxBlockHeader(TzxBlockType.StopTheTapeIf48K));

/// <summary>
/// The text is read past but not kept, so this block carries only its type.
/// </summary>
public sealed class TextDescriptionBlock() : TzxBlock(new TzxBlockHeader(TzxBlockType.TextDescription));

/// <summary>
/// Title, publisher and the like.
/// </summary>
public sealed class ArchiveInfoBlock() : TzxBlock(new TzxBlockHeader(TzxBlockType.ArchiveInfo));
