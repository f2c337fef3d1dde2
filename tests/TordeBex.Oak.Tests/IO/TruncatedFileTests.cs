using TordeBex.OakIO.ZXSpectrum;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.IO;

public class TruncatedFileTests
{
    public static TheoryData<string, byte[]> Files() => new()
    {
        { "v1.z80", Z80V1File.Create48k(new byte[0x10000], true).ToByteArray() },
        { "v2.z80", Z80V2File.Create48k(new byte[0x10000], false).ToByteArray() },
        { "tape.tap", TapTests.TwoBlocks() },
        { "tape.tzx", TzxPzxTests.Tzx() },
        { "tape.pzx", TzxPzxTests.Pzx() },
        { "game.rzx", RzxTests.Recording().ToByteArray() }
    };

    [Theory]
    [MemberData(nameof(Files))]
    public void Truncated_file_is_refused(string name, byte[] file)
    {
        // Five bytes short, every format must throw EndOfStreamException.
        Assert.Throws<EndOfStreamException>(() => ZXSpectrumFileFormat.Load(name, new MemoryStream(file[..^5])));
    }
}
