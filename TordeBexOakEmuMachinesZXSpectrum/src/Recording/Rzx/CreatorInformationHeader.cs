namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

/// <summary>
///     Represents a creator information block.
/// </summary>
public sealed class CreatorInformationHeader : RzxBlockHeader
{
    private const string OakEmuIdentifier = "OakEmu";
    private const int OakEmuMajorVersion = 0;
    private const int OakEmuMinorVersion = 1;

    /// <summary>
    /// Fills in this emulator's own identifier and version for newly created headers.
    /// </summary>
    internal CreatorInformationHeader()
        : base(RzxBlockType.CreatorInformation, Size)
    {
        Identifier = OakEmuIdentifier;
        MajorVersion = OakEmuMajorVersion;
        MinorVersion = OakEmuMinorVersion;
    }

    internal CreatorInformationHeader(Stream stream)
        : base(RzxBlockType.CreatorInformation, Size, stream)
    {
    }

    /// <summary>
    /// Header layout: 4-byte block length, 20-byte identifier at offset 4, then major and minor
    /// version words at offsets 24 and 26.
    /// </summary>
    private const int Size = 28;

    /// <summary>
    ///     Gets the block length.
    /// </summary>
    public override int BlockLength => (int)GetUInt32(0) - Size - 1;

    /// <summary>
    ///     Gets the identifier of the creator.
    /// </summary>
    public string Identifier
    {
        get => GetString(4, 20);
        private init => SetString(4, 20, value);
    }

    /// <summary>
    ///     Gets the major version of the software at the time of creation.
    /// </summary>
    public ushort MajorVersion
    {
        get => GetWord(24);
        private init => SetWord(24, value);
    }

    /// <summary>
    ///     Gets the minor version of the software at the time of creation.
    /// </summary>
    public ushort MinorVersion
    {
        get => GetWord(26);
        private init => SetWord(26, value);
    }
}
