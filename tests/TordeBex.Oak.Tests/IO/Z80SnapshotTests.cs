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
        Random random = new(8);
        random.NextBytes(memory.AsSpan(0x4000, 0x2000));
        memory.AsSpan(0x8000, 300).Fill(0xED);
        memory[0x9000] = 0xED;
        memory.AsSpan(0x9001, 6).Fill(0x00);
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
        Assert.Equal(memory.AsSpan(0x4000).ToArray(), loaded.AsSpan(0x4000).ToArray());
        Assert.Equal((5, true, false, (byte)2), (z80.Header.BorderColour, z80.Header.IFF1, z80.Header.IFF2, z80.Header.InterruptMode));
        Assert.Equal((0x1234, 0x2345, 0x3456, 0x4567, 0x5678, 0x6789, 0x8000, 0xFF00, 0x3F85),
                     (z80.Registers.AF, z80.Registers.BC, z80.Registers.DE, z80.Registers.HL, z80.Registers.IX, z80.Registers.IY, z80.Registers.PC, z80.Registers.SP, z80.Registers.IR));
        Assert.Equal((0xA1B2, 0xB2C3, 0xC3D4, 0xD4E5), (z80.Registers.Shadow.AF, z80.Registers.Shadow.BC, z80.Registers.Shadow.DE, z80.Registers.Shadow.HL));
    }
}
