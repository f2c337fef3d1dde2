using TordeBex.OakIO;
using TordeBex.OakIO.ZXSpectrum;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.IO;

public class Z80SnapshotTests
{
    /// <summary>
    /// A 64K image with runs, single and double EDs, so compression has every case to handle.
    /// </summary>
    private static byte[] Memory()
    {
        byte[] memory = new byte[0x10000];
        // A fixed seed keeps the image, and so the compressed bytes, the same on every run.
        Random random = new(8);
        random.NextBytes(memory.AsSpan(0x4000, 0x2000));
        // 300 EDs is longer than one 255-byte run, so the run has to be split.
        memory.AsSpan(0x8000, 300).Fill(0xED);
        // A lone ED followed by zeros tests the byte that comes after a single ED.
        memory[0x9000] = 0xED;
        memory.AsSpan(0x9001, 6).Fill(0x00);
        // A nonzero last byte shows whether the final byte of memory is kept.
        memory[0xFFFF] = 0x42;
        return memory;
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(1, true)]
    [InlineData(2, false)]
    [InlineData(2, true)]
    public void Snapshot_written_reads_back_equal(int version, bool compress)
    {
        byte[] memory = Memory();
        Z80File file = version == 1 ? Z80V1File.Create48k(memory, compress) : Z80V2File.Create48k(memory, compress);
        file.Header.BorderColour = 5;
        file.Header.IFF1 = true;
        file.Header.InterruptMode = 2;
        file.Registers.AF = 0x1234;
        file.Registers.BC = 0x2345;
        file.Registers.DE = 0x3456;
        file.Registers.HL = 0x4567;
        file.Registers.IX = 0x5678;
        file.Registers.IY = 0x6789;
        file.Registers.PC = 0x8000;
        file.Registers.SP = 0xFF00;
        // R is 85h, so its bit 7, which the .z80 header stores apart from the low 7 bits, has to
        // survive too.
        file.Registers.IR = 0x3F85;
        file.Registers.Shadow.AF = 0xA1B2;
        file.Registers.Shadow.BC = 0xB2C3;
        file.Registers.Shadow.DE = 0xC3D4;
        file.Registers.Shadow.HL = 0xD4E5;

        using MemoryStream stream = new(file.ToByteArray());
        IOFile read = ZXSpectrumFileFormat.Load("game.Z80", stream);

        Z80File z80 = Assert.IsAssignableFrom<Z80File>(read);
        Assert.Equal(file.GetType(), z80.GetType());
        Assert.Equal(compress, z80.Compressed);
        byte[] loaded = new byte[0x10000];
        z80.LoadInto(loaded);
        // Compared from 4000h only: a 48K snapshot holds the RAM, not the ROM.
        Assert.Equal(memory.AsSpan(0x4000).ToArray(), loaded.AsSpan(0x4000).ToArray());
        // IFF2 is never set, so it must come back false.
        Assert.Equal((5, true, false, (byte)2), (z80.Header.BorderColour, z80.Header.IFF1, z80.Header.IFF2, z80.Header.InterruptMode));
        Assert.Equal((0x1234, 0x2345, 0x3456, 0x4567, 0x5678, 0x6789, 0x8000, 0xFF00, 0x3F85),
                     (z80.Registers.AF, z80.Registers.BC, z80.Registers.DE, z80.Registers.HL, z80.Registers.IX, z80.Registers.IY, z80.Registers.PC, z80.Registers.SP, z80.Registers.IR));
        Assert.Equal((0xA1B2, 0xB2C3, 0xC3D4, 0xD4E5), (z80.Registers.Shadow.AF, z80.Registers.Shadow.BC, z80.Registers.Shadow.DE, z80.Registers.Shadow.HL));
    }

    [Fact]
    public void V3_48k_file_made_from_the_documented_layout_reads()
    {
        // Bytes 6-7 (PC) left zero mark a file of version 2 or later; the 54-byte additional
        // header that follows makes it version 3.
        byte[] header = new byte[30];
        header[0] = 0x11;
        header[1] = 0x22;
        // The border sits in bits 1-3 of byte 12; byte 29 holds the interrupt mode in bits 0-1.
        header[12] = 3 << 1;
        header[29] = 1;
        byte[] additional = new byte[54];
        additional[0] = 0x00;
        // PC 6000h, stored low byte first.
        additional[1] = 0x60;
        // Each ED ED n b codes n copies of b, with n at most 255. 4000h = 64 x 255 + 64, so 64
        // full runs are followed by one run of 64.
        static byte[] Runs(byte value, int count) => [.. Enumerable.Repeat<byte[]>([0xED, 0xED, 0xFF, value], count / 255).SelectMany(r => r), 0xED, 0xED, (byte)(count % 255), value];
        byte[] page4 = Runs(0x22, 0x4000);
        byte[] page5 = [1, 2, 3, .. Runs(0x33, 0x4000 - 3)];
        // A length of FFFFh marks a page stored uncompressed as 16384 bytes. In a 48K file, pages
        // 8, 4 and 5 load at 4000h, 8000h and C000h.
        byte[] file =
        [
            .. header, 54, 0, .. additional,
            0xFF, 0xFF, 8, .. Enumerable.Repeat((byte)0x11, 0x4000),
            (byte)page4.Length, (byte)(page4.Length >> 8), 4, .. page4,
            (byte)page5.Length, (byte)(page5.Length >> 8), 5, .. page5
        ];

        Z80File z80 = Z80Format.Instance.Read(file);

        byte[] memory = new byte[0x10000];
        z80.LoadInto(memory);
        Assert.Equal((0x6000, 0x1122, (byte)3, (byte)1), (z80.Registers.PC, z80.Registers.AF, z80.Header.BorderColour, z80.Header.InterruptMode));
        Assert.Equal((0x11, 0x11, 0x22, 0x22), (memory[0x4000], memory[0x7FFF], memory[0x8000], memory[0xBFFF]));
        Assert.Equal([1, 2, 3, 0x33], memory[0xC000..0xC004]);
        Assert.Equal(0x33, memory[0xFFFF]);
    }

    /// <summary>
    /// Four equal bytes stay literal, while five become a run. Two EDs are always coded as a run.
    /// The byte after a lone ED stays literal, so ED and six zeros give ED, 0, then a run of five
    /// zeros.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0x41, 0x41, 0x41, 0x41 }, new byte[] { 0x41, 0x41, 0x41, 0x41 })]
    [InlineData(new byte[] { 0x41, 0x41, 0x41, 0x41, 0x41 }, new byte[] { 0xED, 0xED, 5, 0x41 })]
    [InlineData(new byte[] { 0xED, 0xED }, new byte[] { 0xED, 0xED, 2, 0xED })]
    [InlineData(new byte[] { 0xED, 0, 0, 0, 0, 0, 0 }, new byte[] { 0xED, 0, 0xED, 0xED, 5, 0 })]
    public void Compression_codes_runs_of_five_and_double_eds(byte[] data, byte[] compressed)
    {
        Assert.Equal(compressed, Z80Format.Compress(data));
        Assert.Equal(data, Z80Format.Decompress(compressed, data.Length));
    }
}
