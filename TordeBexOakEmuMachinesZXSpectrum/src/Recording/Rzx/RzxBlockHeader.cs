using TordeBex.OakAsm.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

/// <summary>
///     Represents a base class for RZX block headers.
/// </summary>
public abstract class RzxBlockHeader : BlockHeader
{
    /// <summary>
    ///     Gets the block length.
    /// </summary>
    public virtual int BlockLength => 0;

    /// <summary>
    ///     Gets the <see cref="RzxBlockType" />.
    /// </summary>
    public RzxBlockType Type { get; }

    /// <inheritdoc />
    protected RzxBlockHeader(RzxBlockType type, int size) : base(size) => Type = type;

    /// <inheritdoc />
    protected RzxBlockHeader(RzxBlockType type, int size, Stream stream) : base(size, stream) => Type = type;

    /// <inheritdoc />
    public override string ToString() => Type.ToString();
}
