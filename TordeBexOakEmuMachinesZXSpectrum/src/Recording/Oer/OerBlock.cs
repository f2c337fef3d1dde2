using TordeBex.OakAsm.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

/// <summary>
///     Represents a base class for an Oer block.
/// </summary>
public abstract class OerBlock : Block<OerBlockHeader>
{
    /// <summary>
    ///     Gets the type of the block.
    /// </summary>
    public OerBlockType Type => Header.Type;

    private protected OerBlock(OerBlockHeader header, Stream stream)
        : this(header, stream.ReadExactly(ValidateBlockLength(header.BlockLength, stream)))
    {
    }

    private static int ValidateBlockLength(int length, Stream stream)
    {
        if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
        {
            throw new InvalidDataException($"Invalid block length {length}.");
        }

        return length;
    }

    /// <summary>
    /// Used when creating blocks from data in memory rather than reading them from a stream.
    /// </summary>
    private protected OerBlock(OerBlockHeader header, IReadOnlyList<byte> data) : base(header, data)
    {
    }

    /// <inheritdoc />
    public override string ToString() => Header.ToString();
}

/// <summary>
///    Represents a specific type of Oer block with its corresponding header type.
/// </summary>
/// <typeparam name="THeader">
///    The type of the header associated with this block.
/// </typeparam>
public abstract class OerBlock<THeader> : OerBlock where THeader : OerBlockHeader
{
    private protected OerBlock(THeader header, Stream stream)
        : base(header, stream)
    {
    }

    private protected OerBlock(OerBlockHeader header, IReadOnlyList<byte> data) : base(header, data)
    {
    }

    /// <inheritdoc cref="Block.Header" />
    public new THeader Header => (THeader)base.Header;
}
