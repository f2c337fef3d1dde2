using TordeBex.OakAsm.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

/// <summary>
///     Represents a RZX header.
/// </summary>
public sealed class RzxHeader : Header
{
    /// <summary>
    /// 4-byte identifier, major and minor version bytes, and 4 bytes of flags.
    /// </summary>
    internal const int Length = 10;
    private const string ExpectedIdentifier = "RZX!";

    internal RzxHeader(Stream stream) : base(stream, Length) { }

    internal RzxHeader() : base(Length)
    {
        FileIdentifier = ExpectedIdentifier;
        MajorVersion = 0;
        MinorVersion = 13;
    }

    /// <summary>
    ///     Gets the file identifier.
    /// </summary>
    public string FileIdentifier
    {
        get => GetString(0, 4);
        private init => SetString(0, 4, value);
    }

    /// <summary>
    ///     Gets the major version.
    /// </summary>
    /// <remarks>
    ///     Currently not used.
    /// </remarks>
    public byte MajorVersion
    {
        get => GetByte(4);
        private init => SetByte(4, value);
    }

    /// <summary>
    ///     Gets the minor version.
    /// </summary>
    /// <remarks>
    ///     This should be == 13 for the current version of the RZX format.
    /// </remarks>
    public byte MinorVersion
    {
        get => GetByte(5);
        private init => SetByte(5, value);
    }

    /// <summary>
    ///     Gets the flags.
    /// </summary>
    public uint Flags
    {
        get => GetUInt32(6);
        private init => SetUInt32(6, value);
    }

    /// <summary>
    ///     Gets a value indicating whether or not this is a valid header, i.e. <see cref="FileIdentifier" /> is correct.
    /// </summary>
    public bool IsValid => FileIdentifier == ExpectedIdentifier;
}
