using System.IO.Compression;
using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes;
using TordeBex.OakIO;
using TordeBex.OakIO.ZXSpectrum;
using TordeBex.OakIO.ZXSpectrum.Tape.Tap;
using Xunit;

namespace TordeBex.Oak.Tests.IO;

public class TapTests
{
    /// <summary>
    /// The little-endian length counts the contents and the trailing checksum, which is the XOR of
    /// every content byte including the flag. Block(0xFF, 4, 5) ends with FF ^ 4 ^ 5.
    /// </summary>
    internal static byte[] Block(params byte[] contents) => [(byte)(contents.Length + 1), (byte)((contents.Length + 1) >> 8), .. contents, contents.Aggregate((byte)0, (x, b) => (byte)(x ^ b))];

    /// <summary>
    /// Flag 00h, the type, a name padded with spaces to 10 characters, the length, the start
    /// address, then the word 8000h.
    /// </summary>
    internal static byte[] CodeHeader(string name, ushort length, ushort address) =>
        Block([0x00, (byte)TapType.Code, .. name.PadRight(10).Select(c => (byte)c), (byte)length, (byte)(length >> 8), (byte)address, (byte)(address >> 8), 0x00, 0x80]);

    /// <summary>
    /// Two code blocks, each a header and its data.
    /// </summary>
    internal static byte[] TwoBlocks() => [.. CodeHeader("first", 3, 0x8000), .. Block(0xFF, 1, 2, 3), .. CodeHeader("second", 2, 0x9000), .. Block(0xFF, 4, 5)];

    [Fact]
    public void Tap_in_a_zip_loads_its_code_blocks_at_their_addresses()
    {
        string path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.tap.zip");
        // The archive is disposed before Load, so the entry is written out to the file.
        using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            using Stream entry = archive.CreateEntry("game.tap").Open();
            entry.Write(TwoBlocks());
        }

        IOFile file = ZXSpectrumFileFormat.Load(path);
        File.Delete(path);

        byte[] memory = new byte[0x10000];
        // Only the data bytes land in memory, without the flag or checksum.
        file.LoadInto(memory);
        Assert.Equal([1, 2, 3], memory[0x8000..0x8003]);
        Assert.Equal([4, 5], memory[0x9000..0x9002]);
    }

    [Fact]
    public void Tap_of_two_blocks_plays_header_and_data_at_rom_timings()
    {
        TapFile tap = Assert.IsType<TapFile>(TapFormat.Instance.Read(TwoBlocks()));

        Assert.Equal(2, tap.Blocks.Count);
        Assert.Equal([0xFF, 4, 5, 0xFF ^ 4 ^ 5], tap.Blocks[1].Data);

        TapeSignal expected = new();
        foreach (TapBlock block in tap.Blocks)
        {
            // ROM timings in T-states: 8063 pilot pulses before a header and 3223 before data,
            // sync pulses of 667 and 735, two pulses of 855 or 1710 per bit, and a pause of
            // 3,500,000 at low level.
            expected.Pulses([.. Enumerable.Repeat(2168, 8063), 667, 735], false).Bits(block.Header.Data, 855, 1710)
                    .Pause(3_500_000, false)
                    .Pulses([.. Enumerable.Repeat(2168, 3223), 667, 735], false).Bits(block.Data, 855, 1710)
                    .Pause(3_500_000, false);
        }

        Assert.Equal(expected.Edges(), TapeSignal.Played(Tape.Create(tap)));
    }
}
