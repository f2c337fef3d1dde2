using TordeBex.OakIO;
using TordeBex.OakIO.ZXSpectrum;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.IO;

public class RzxTests
{
    /// <summary>
    /// The three frames cover input reads, a repeat of the previous reads with none of its own, and
    /// a frame with no reads.
    /// </summary>
    internal static RzxFile Recording() => new(
    [
        new RzxCreatorBlock("OakEmu", 1, 2),
        new RzxSnapshotBlock("z80", Z80V2File.Create48k(new byte[0x10000], true).ToByteArray()),
        new RzxInputRecordingBlock([new RzxInputFrame(1000, [0xBF, 0xFF, 0x1F]), new RzxInputFrame(2000, [], true), new RzxInputFrame(3000, [])])
    ]);

    [Fact]
    public void Recording_written_reads_back_equal()
    {
        RzxFile file = Recording();

        IOFile read = ZXSpectrumFileFormat.Load("game.rzx", new MemoryStream(file.ToByteArray()));

        RzxFile rzx = Assert.IsType<RzxFile>(read);
        RzxCreatorBlock creator = Assert.IsType<RzxCreatorBlock>(rzx.Blocks[0]);
        Assert.Equal(("OakEmu", 1, 2), (creator.Creator, creator.MajorVersion, creator.MinorVersion));
        Assert.Equal("z80", rzx.Snapshot!.Extension);
        Assert.Equal(file.Snapshot!.SnapshotData, rzx.Snapshot.SnapshotData);
        // The embedded snapshot must still parse as a Z80 v2 file.
        Assert.IsType<Z80V2File>(Z80Format.Instance.Read(rzx.Snapshot.SnapshotData.ToArray()));
        // Frames are compared field by field, as tuples.
        Assert.Equal(file.InputRecordings.Single().Frames.Select(f => (f.FetchCount, f.InputReads, f.RepeatsPreviousInputReads)),
                     rzx.InputRecordings.Single().Frames.Select(f => (f.FetchCount, f.InputReads, f.RepeatsPreviousInputReads)));
    }
}
