using TordeBex.OakAsm.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

/// <summary>
///     Represents a OEmu recording file header.
/// </summary>
public sealed class OerHeader : Header
{
    /// <summary>
    /// A 15-byte identifier followed by major and minor version bytes.
    /// </summary>
    internal const int Length = 17;

    private const string ExpectedIdentifier = "OakEmuRecording";
    private const int ExpectedIdentifierLength = 15;

    internal OerHeader(Stream stream) : base(stream, Length) { }

    internal OerHeader() : base(Length)
    {
        FileIdentifier = ExpectedIdentifier;
        MajorVersion = 0;
        MinorVersion = 1;
    }

    /// <summary>
    ///     Gets the file identifier.
    /// </summary>
    public string FileIdentifier
    {
        get => GetString(0, ExpectedIdentifierLength);
        private init => SetString(0, ExpectedIdentifierLength, value);
    }

    /// <summary>
    ///     Gets the major version.
    /// </summary>
    public byte MajorVersion
    {
        get => GetByte(ExpectedIdentifierLength);
        private init => SetByte(ExpectedIdentifierLength, value);
    }

    /// <summary>
    ///     Gets the minor version.
    /// </summary>
    public byte MinorVersion
    {
        get => GetByte(ExpectedIdentifierLength + 1);
        private init => SetByte(ExpectedIdentifierLength + 1, value);
    }

    /// <summary>
    ///     Gets a value indicating whether or not this is a valid header, i.e. <see cref="FileIdentifier" /> is correct.
    /// </summary>
    public bool IsValid => FileIdentifier == ExpectedIdentifier;
}
