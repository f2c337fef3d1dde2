using System.Text;
using System.Text.RegularExpressions;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Machines.ZXSpectrum;
using TordeBex.OakEmu.Machines.ZXSpectrum.Audio.Wav;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.Spectrum;

public class ZXSpectrumTests
{
    /// <summary>
    /// At 0x8000: draws 8 red pixels on blue at the top left, then loops: reads keys B..Space (port 0x7FFE) into 0x9000,
    /// beeps (speaker on, wait, off, wait) with a red border.
    /// </summary>
    private static readonly byte[] Program =
    [
        0xF3,             // 8000 DI
        0x3E, 0x02,       // 8001 LD A,2
        0xD3, 0xFE,       // 8003 OUT (FEh),A
        0x21, 0x00, 0x40, // 8005 LD HL,4000h
        0x36, 0xFF,       // 8008 LD (HL),FFh
        0x21, 0x00, 0x58, // 800A LD HL,5800h
        0x36, 0x0A,       // 800D LD (HL),0Ah      ; ink red, paper blue
        0x3E, 0x7F,       // 800F LD A,7Fh         ; loop
        0xDB, 0xFE,       // 8011 IN A,(FEh)
        0x32, 0x00, 0x90, // 8013 LD (9000h),A
        0x3E, 0x12,       // 8016 LD A,12h         ; speaker on, border red
        0xD3, 0xFE,       // 8018 OUT (FEh),A
        0x06, 0x00,       // 801A LD B,0
        0x10, 0xFE,       // 801C DJNZ 801Ch
        0x3E, 0x02,       // 801E LD A,2           ; speaker off
        0xD3, 0xFE,       // 8020 OUT (FEh),A
        0x06, 0x00,       // 8022 LD B,0
        0x10, 0xFE,       // 8024 DJNZ 8024h
        0x18, 0xE7,       // 8026 JR 800Fh
    ];

    public static TheoryData<EmulatorType> Emulators => [EmulatorType.Fast, EmulatorType.Basic];

    [Theory]
    [MemberData(nameof(Emulators))]
    public void BootsTheRomToItsPrompt(EmulatorType emulator)
    {
        var spectrum = ZXSpectrum.Create48k(emulator, ScreenType.Fast);

        spectrum.ExecuteFrames(150);

        Assert.Contains("1981", ReadScreenLine(spectrum, 23));
        // The image is screen memory drawn in the attributes' colours: the text in black ink on white paper.
        var image = spectrum.Screen.Image;
        for (var x = 0; x < 256; x++)
        {
            var set = (spectrum.Memory.ReadByte(0x50E0 + x / 8) & (0x80 >> (x % 8))) != 0;
            Assert.Equal(set ? PixelColour.Black : PixelColour.White, image[x, 184]);
        }
    }

    [Theory]
    [InlineData(EmulatorType.Fast, ScreenType.Fast)]
    [InlineData(EmulatorType.Fast, ScreenType.Accurate)]
    [InlineData(EmulatorType.Basic, ScreenType.Accurate)]
    public void LoadsAndRunsASnapshot(EmulatorType emulator, ScreenType screen)
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k(emulator, screen, enableSound: true));
        var samples = new List<double>();
        using var wav = new MemoryStream();

        using (spectrum.Beeper.SubscribeToUpdates(samples.Add))
        using (spectrum.Beeper.Record(new WavRecorder(wav, leaveOpen: true)))
        {
            spectrum.ExecuteFrames(2);
        }

        Assert.Equal(0xBF, spectrum.Memory.ReadByte(0x9000));
        spectrum.Keyboard.Press(Keys.Space);
        spectrum.ExecuteFrame();
        Assert.Equal(0xBE, spectrum.Memory.ReadByte(0x9000));

        var (left, top) = screen == ScreenType.Accurate ? (48, 48) : (0, 0);
        Assert.Equal(Colour.Red, spectrum.Screen.Border);
        Assert.Equal(PixelColour.Red, spectrum.Screen.Image[left, top]);
        Assert.Equal(PixelColour.Blue, spectrum.Screen.Image[left, top + 1]);
        Assert.Equal(PixelColour.Black, spectrum.Screen.Image[left + 8, top]);
        if (screen == ScreenType.Accurate)
        {
            Assert.Equal(PixelColour.Red, spectrum.Screen.Image[0, 0]);
        }

        // Two frames at 44.1 kHz; the speaker is on about half the time.
        Assert.InRange(samples.Count, 1760, 1770);
        Assert.Contains(samples, s => s > 0.9);
        Assert.Contains(samples, s => s < -0.9);
        var bytes = wav.ToArray();
        Assert.Equal("RIFF", Encoding.ASCII.GetString(bytes, 0, 4));
        Assert.Equal(samples.Count * 2, BitConverter.ToInt32(bytes, 40));
        Assert.Equal(44 + samples.Count * 2, bytes.Length);
    }

    [Fact]
    public void SavedZ80SnapshotsRunOnIdentically()
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k());
        spectrum.Run(12_345);
        var fromV1 = ZXSpectrum.Create48k();
        var fromV2 = ZXSpectrum.Create48k();

        fromV1.Load(Z80Format.Instance.Read(spectrum.GetZ80SnapshotV1().ToByteArray()));
        fromV2.Load(Z80Format.Instance.Read(spectrum.GetZ80SnapshotV2().ToByteArray()));

        foreach (var machine in new[] { spectrum, fromV1, fromV2 })
        {
            machine.Keyboard.Press(Keys.Space);
            machine.ExecuteFrames(3);
        }
        foreach (var loaded in new[] { fromV1, fromV2 })
        {
            Assert.True(spectrum.Memory.AsSpan(0x4000).SequenceEqual(loaded.Memory.AsSpan(0x4000)));
            Assert.Equal(spectrum.Cpu.Registers.PC, loaded.Cpu.Registers.PC);
            Assert.Equal(spectrum.Cpu.Registers.AF, loaded.Cpu.Registers.AF);
            Assert.Equal(spectrum.Cpu.Registers.BC, loaded.Cpu.Registers.BC);
            Assert.Equal(spectrum.Cpu.Registers.HL, loaded.Cpu.Registers.HL);
            Assert.Equal(spectrum.Cpu.Registers.SP, loaded.Cpu.Registers.SP);
        }
    }

    [Theory]
    [MemberData(nameof(Emulators))]
    public void CopyRunsOnIdentically(EmulatorType emulator)
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k(emulator));
        spectrum.Run(12_345);

        var copy = spectrum.Copy();
        spectrum.ExecuteFrames(3);
        copy.ExecuteFrames(3);

        Assert.True(spectrum.Memory.AsSpan().SequenceEqual(copy.Memory.AsSpan()));
        Assert.Equal(spectrum.Cpu.Registers, copy.Cpu.Registers, TordeBex.OakEmu.Machines.ZXSpectrum.Cpu.Z80RegistersEqualityComparer.Instance);
        Assert.Equal(spectrum.Cpu.TStates, copy.Cpu.TStates);
        Assert.True(((PixelImage)spectrum.Screen.Image).Equivalent((PixelImage)copy.Screen.Image));
    }

    [Theory]
    [MemberData(nameof(Emulators))]
    public void BreakpointStopsAFrame(EmulatorType emulator)
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k(emulator));

        using (spectrum.Cpu.Breakpoints.Register(0x8016, () => AfterBreakpoint.Stop))
        {
            Assert.Equal(ExecutionResult.BreakpointStop, spectrum.ExecuteFrame());
            Assert.Equal(0x8016, spectrum.Cpu.Registers.PC);
        }

        spectrum.RunUntilAddressReached(0x8016);
        Assert.Equal(0x8016, spectrum.Cpu.Registers.PC);
        Assert.Equal(ExecutionResult.Completed, spectrum.ExecuteFrame());
    }

    [Fact]
    public void DumpWritesRegistersDisassemblyAndScreenshot()
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k());
        spectrum.RunUntilAddressReached(0x8016);

        var html = spectrum.Dump().ToHtml();

        Assert.Contains("<th>PC</th><td>0x8016</td>", html);
        Assert.Contains("<td>0x8016</td><td>LD A, $12</td>", html);
        Assert.Contains("data:image/bmp;base64,Qk", html);
        Assert.DoesNotMatch(@"\{[A-Za-z0-9']+\}", html);
    }

    private static ZXSpectrum LoadProgram(ZXSpectrum spectrum)
    {
        var memory = new byte[0x10000];
        Program.CopyTo(memory, 0x8000);
        var snapshot = Z80V1File.Create48k(memory, compress: true);
        snapshot.Header.Registers.PC = 0x8000;
        snapshot.Header.Registers.SP = 0xFF00;
        var path = Path.Combine(Path.GetTempPath(), $"zx-{Guid.NewGuid():N}.z80");
        snapshot.Write(path);
        try
        {
            spectrum.Load(path);
        }
        finally
        {
            File.Delete(path);
        }

        return spectrum;
    }

    /// <summary>Reads one of the 24 text lines from screen memory, matching each cell against the ROM's font (CHARS).</summary>
    private static string ReadScreenLine(ZXSpectrum spectrum, int row)
    {
        var font = spectrum.Memory.ReadWord(0x5C36) + 256;
        var text = new StringBuilder();
        for (var column = 0; column < 32; column++)
        {
            var cell = Enumerable.Range(0, 8)
                .Select(line => spectrum.Memory.ReadByte(0x4000 + ((row & 0x18) << 8) + (line << 8) + ((row & 7) << 5) + column))
                .ToArray();
            var code = Enumerable.Range(0, 96).FirstOrDefault(c => Enumerable.Range(0, 8).All(line => spectrum.Memory.ReadByte(font + c * 8 + line) == cell[line]), -1);
            text.Append(code < 0 ? '?' : (char)(code + 32));
        }

        return text.ToString();
    }
}
