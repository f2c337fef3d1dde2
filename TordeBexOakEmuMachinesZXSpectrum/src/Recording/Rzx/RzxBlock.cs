using TordeBex.OakAsm.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

/// <summary>
///     Represents a base class for RZX blocks.
/// </summary>
public abstract class RzxBlock : Block<RzxBlockHeader>
{
    /// <summary>
    /// The block length is checked before the data is read, so a negative or oversized length fails
    /// before any read happens.
    /// </summary>
    private protected RzxBlock(RzxBlockHeader header, Stream stream) : base(header, stream.ReadExactly(ValidateBlockLength(header.BlockLength, stream)))
    {
    }

    private static int ValidateBlockLength(int length, Stream stream)
    {
        // The remaining-length check can only be made on seekable streams; other streams rely on
        // the exact read to fail.
        if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
        {
            throw new InvalidDataException($"Invalid block length {length}.");
        }

        return length;
    }

    /// <inheritdoc />
    public override string ToString() => Header.ToString();
}

/// <summary>
///    Represents a specific type of RZX block with its corresponding header type.
/// </summary>
/// <typeparam name="THeader">
///    The type of the header associated with this block.
/// </typeparam>
public abstract class RzxBlock<THeader> : RzxBlock where THeader : RzxBlockHeader
{
    private protected RzxBlock(THeader header, Stream stream) : base(header, stream)
    {
    }

    /// <inheritdoc cref="Block.Header" />
    public new THeader Header => (THeader)base.Header;
}
