namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

/// <summary>
///     Represents a block that contains information about the creator of the RZX file.
/// </summary>
public sealed class CreatorInformationBlock : RzxBlock<CreatorInformationHeader>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="CreatorInformationBlock" /> class from a stream.
    /// </summary>
    /// <param name="stream">
    ///     The stream.
    /// </param>
    public CreatorInformationBlock(Stream stream)
        : base(new CreatorInformationHeader(stream), stream)
    {
    }
}
