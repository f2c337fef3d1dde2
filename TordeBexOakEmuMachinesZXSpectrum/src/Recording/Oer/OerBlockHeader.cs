using TordeBex.OakAsm.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

/// <summary>
///     Represents a base class for an Oer block header.
/// </summary>
public abstract class OerBlockHeader : BlockHeader
{
    /// <summary>
    ///     Gets the block length.
    /// </summary>
    public abstract int BlockLength { get; }

    /// <summary>
    ///     Gets the <see cref="OerBlockType" />.
    /// </summary>
    public OerBlockType Type { get; }

    /// <inheritdoc />
    protected OerBlockHeader(OerBlockType type, int size) : base(size) => Type = type;

    /// <inheritdoc />
    protected OerBlockHeader(OerBlockType type, int size, Stream stream) : base(size, stream) => Type = type;

    /// <inheritdoc />
    public override string ToString() => Type.ToString();
}
