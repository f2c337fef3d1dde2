/*
 * Six-byte snapshot block header with a three-character format extension at offset 0 and a
 * little-endian 24-bit data length at offset 3.
 */
using TordeBex.OakAsm;
using TordeBex.OakAsm.IO.ZXSpectrum;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

public sealed class SnapshotHeader : OerBlockHeader
{
    private const int Size = 6;

    internal SnapshotHeader(SnapshotFile snapshotFile, int length)
        : base(OerBlockType.Snapshot, Size)
    {
        Format      = snapshotFile.Format.FileExtension;
        // The 24-bit field holds lengths up to 16,777,215 bytes.
        SetUInt24(3, length, Endian.Little);
    }

    [SetsRequiredMembers]
    internal SnapshotHeader(Stream stream)
        : base(OerBlockType.Snapshot, Size, stream)
    {
    }

    public string Format
    {
        // Format takes exactly three bytes, so the extension is read back as three characters.
        get => GetString(0, 3);
        private init => SetString(0, 3, value);
    }

    public override int BlockLength
    {
        get => GetUInt24(3, Endian.Little);
    }
}
