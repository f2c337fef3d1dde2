/*
 * Wraps a serialized snapshot as an OER block by pairing a SnapshotHeader with the raw file bytes.
 * Create writes the snapshot and sizes the header from the byte count. The SnapshotFile property
 * parses those bytes back.
 */
using TordeBex.OakAsm;
using TordeBex.OakAsm.IO.ZXSpectrum;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

public sealed class SnapshotBlock : OerBlock<SnapshotHeader>
{
    internal SnapshotBlock(Stream stream)
        : base(new SnapshotHeader(stream), stream)
    {
    }

    private SnapshotBlock(SnapshotHeader header, IReadOnlyList<byte> data)
        : base(header, data)
    {
    }

    public SnapshotFile SnapshotFile
    {
        get
        {
            using var stream = new ReadOnlyListStream(Data);
            // The name carries the stored format as its extension, so format z80 gives
            // Snapshot.z80, and each get parses the data anew.
            return (SnapshotFile)ZXSpectrumFile.Read("Snapshot." + Header.Format, stream);
        }
    }

    public static SnapshotBlock Create(SnapshotFile snapshotFile)
    {
        var data = snapshotFile.Write();
        var header = new SnapshotHeader(snapshotFile, data.Length);

        return new SnapshotBlock(header, data);
    }
}
