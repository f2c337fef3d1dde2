using System.Text;
using TordeBex.Oak.Stubs.Games;
using TordeBex.OakAsm.IO;
using TordeBex.OakEmu;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Machines.ZXSpectrum;
using TordeBex.OakEmu.Machines.ZXSpectrum.Audio.Wav;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakEmu.Serialization;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using TordeBex.OakIO.ZXSpectrum.Tape;
using TordeBex.OakIO.ZXSpectrum.Tape.Tap;
using TordeBex.Oak.Tests.IO;
using Xunit;

namespace TordeBex.Oak.Tests.Spectrum;

public class ZXSpectrumTests
{
    /// <summary>
    /// Draws 8 red pixels on blue at the top left, then loops: reads keys B..Space (port 7FFEh) into 9000h and beeps
    /// (speaker on, wait, off, wait) with a red border. "beep" (the speaker on) is at 8016h.
    /// </summary>
    private const string Program = """
        org 8000h
        di
        ld a,2
        out (0FEh),a
        ld hl,4000h
        ld (hl),0FFh
        ld hl,5800h
        ld (hl),0Ah
        loop:
        ld a,7Fh
        in a,(0FEh)
        ld (9000h),a
        beep:
        ld a,12h
        out (0FEh),a
        ld b,0
        on:
        djnz on
        ld a,2
        out (0FEh),a
        ld b,0
        off:
        djnz off
        jr loop
        """;

    /// <summary>
    /// di is 1 byte and the setup runs to loop at 800Fh; ld a,7Fh, in and ld (9000h),a then take 2
    /// + 2 + 3 bytes.
    /// </summary>
    private const ushort Beep = 0x8016;

    /// <summary>
    /// Assembled once and shared by every test.
    /// </summary>
    private static readonly Output Assembled = StandInImage.Assemble(Program);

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
            // 50E0h is row 23's top pixel line: 4000h + 1000h for the third third, + E0h for row 7
            // within it; y 184 = 23 x 8.
            var set = (spectrum.Memory.ReadByte(0x50E0 + x / 8) & (0x80 >> (x % 8))) != 0;
            Assert.Equal(set ? PixelColour.Black : PixelColour.White, image[x, 184]);
        }
    }

    [Theory]
    [InlineData(EmulatorType.Fast, ScreenType.Fast)]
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

        // Bits 0-4 are the keys B to Space, low when pressed; BFh means none are pressed, and
        // Space clears bit 0, giving BEh.
        Assert.Equal(0xBF, spectrum.Memory.ReadByte(0x9000));
        spectrum.Keyboard.Press(Keys.Space);
        spectrum.ExecuteFrame();
        Assert.Equal(0xBE, spectrum.Memory.ReadByte(0x9000));

        // The Accurate image has a 48-pixel border at the left and top, while the Fast image is
        // the display alone.
        var (left, top) = screen == ScreenType.Accurate ? (48, 48) : (0, 0);
        Assert.Equal(Colour.Red, spectrum.Screen.Border);
        Assert.Equal(PixelColour.Red, spectrum.Screen.Image[left, top]);
        // Attribute 0Ah is red ink (2) on blue paper (1). Only the top pixel row was set to FFh,
        // so the row below shows paper.
        Assert.Equal(PixelColour.Blue, spectrum.Screen.Image[left, top + 1]);
        // The next cell's attribute is 0, so it shows black.
        Assert.Equal(PixelColour.Black, spectrum.Screen.Image[left + 8, top]);
        if (screen == ScreenType.Accurate)
        {
            // The Accurate image's corner is border, drawn red.
            Assert.Equal(PixelColour.Red, spectrum.Screen.Image[0, 0]);
        }

        // Two frames at 44.1 kHz; the speaker is on about half the time.
        Assert.InRange(samples.Count, 1760, 1770);
        // Samples near +1 and -1 show the speaker was both on and off.
        Assert.Contains(samples, s => s > 0.9);
        Assert.Contains(samples, s => s < -0.9);
        var bytes = wav.ToArray();
        Assert.Equal("RIFF", Encoding.ASCII.GetString(bytes, 0, 4));
        // In the 44-byte header, bytes 40-43 give the data length, at two bytes a sample.
        Assert.Equal(samples.Count * 2, BitConverter.ToInt32(bytes, 40));
        Assert.Equal(44 + samples.Count * 2, bytes.Length);
    }

    [Fact]
    public void ABeeperUpdateClosesEverySampleItSpans()
    {
        var beeper = ZXSpectrum.Create48k(enableSound: true).Beeper;
        var samples = new List<double>();

        // 200 T-states of silence at about 79.4 a sample.
        using (beeper.SubscribeToUpdates(samples.Add))
        {
            // 200 / 79.4 is about 2.5, so two whole samples; -1.0 is the speaker off.
            beeper.Update(200);
        }

        Assert.Equal([-1.0, -1.0], samples);
    }

    [Fact]
    public void SavedZ80SnapshotsRunOnIdentically()
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k());
        // Run(12345) leaves the machine mid-frame, so the snapshots are taken between interrupts.
        spectrum.Run(12_345);
        var fromV1 = ZXSpectrum.Create48k();
        var fromV2 = ZXSpectrum.Create48k();

        fromV1.Load(Z80Format.Instance.Read(spectrum.GetZ80SnapshotV1().ToByteArray()));
        fromV2.Load(Z80Format.Instance.Read(spectrum.GetZ80SnapshotV2().ToByteArray()));
        // The border is restored from the snapshot header.
        Assert.Equal(Colour.Red, fromV1.Screen.Border);
        Assert.Equal(Colour.Red, fromV2.Screen.Border);

        foreach (var machine in new[] { spectrum, fromV1, fromV2 })
        {
            machine.Keyboard.Press(Keys.Space);
            machine.ExecuteFrames(3);
        }
        foreach (var loaded in new[] { fromV1, fromV2 })
        {
            // Compared from 4000h, the RAM only.
            Assert.True(spectrum.Memory.AsSpan(0x4000).SequenceEqual(loaded.Memory.AsSpan(0x4000)));
            Assert.Equal(spectrum.Cpu.Registers.PC, loaded.Cpu.Registers.PC);
            Assert.Equal(spectrum.Cpu.Registers.AF, loaded.Cpu.Registers.AF);
            Assert.Equal(spectrum.Cpu.Registers.BC, loaded.Cpu.Registers.BC);
            Assert.Equal(spectrum.Cpu.Registers.HL, loaded.Cpu.Registers.HL);
            Assert.Equal(spectrum.Cpu.Registers.SP, loaded.Cpu.Registers.SP);
        }
    }

    [Fact]
    public void SavedZ80SnapshotsKeepTheInterruptState()
    {
        var spectrum = ZXSpectrum.Create48k();
        // 150 frames let the ROM boot and turn interrupts on.
        spectrum.ExecuteFrames(150);
        var fromV1 = ZXSpectrum.Create48k();
        var fromV2 = ZXSpectrum.Create48k();

        fromV1.Load(Z80Format.Instance.Read(spectrum.GetZ80SnapshotV1().ToByteArray()));
        fromV2.Load(Z80Format.Instance.Read(spectrum.GetZ80SnapshotV2().ToByteArray()));

        // The ROM's interrupt routine counts FRAMES (5C78h).
        foreach (var machine in new[] { spectrum, fromV1, fromV2 })
        {
            // ReadWord takes the low two bytes of FRAMES, which cannot wrap in 200 frames.
            var frames = machine.Memory.ReadWord(0x5C78);
            machine.ExecuteFrames(50);
            Assert.Equal(frames + 50, machine.Memory.ReadWord(0x5C78));
        }
    }

    [Theory]
    [MemberData(nameof(Emulators))]
    public void RomIsNotWritable(EmulatorType emulator)
    {
        var spectrum = ZXSpectrum.Create48k(emulator);
        var rom = spectrum.Memory.ReadByte(0x0001);
        spectrum.Memory.Load(StandInImage.Assemble("org 8000h\nld a,5Ah\nld (0001h),a\nhalt"));
        spectrum.Cpu.Registers.PC = 0x8000;

        spectrum.Run(100);

        // 8006h is past the HALT at 8005h, so the store before it ran.
        Assert.Equal(0x8006, spectrum.Cpu.Registers.PC);
        Assert.Equal(rom, spectrum.Memory.ReadByte(0x0001));
    }

    [Theory]
    [MemberData(nameof(Emulators))]
    public void CopyRunsOnIdentically(EmulatorType emulator)
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k(emulator));
        spectrum.Run(12_345);

        // A state saved with output on, restored after the size was taken with it off, is copied at its own size.
        var saved = BinarySerializer.Serialize(spectrum);
        spectrum.DisableOutput = true;
        BinarySerializer.Serialize(spectrum);
        BinarySerializer.Restore(spectrum, saved);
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

        // Leaving this block removes the breakpoint, so later frames run through.
        using (spectrum.Cpu.Breakpoints.Register(Beep, () => AfterBreakpoint.Stop))
        {
            Assert.Equal(ExecutionResult.BreakpointStop, spectrum.ExecuteFrame());
            Assert.Equal(Beep, spectrum.Cpu.Registers.PC);
        }

        spectrum.RunUntilAddressReached(Beep);
        Assert.Equal(Beep, spectrum.Cpu.Registers.PC);
        Assert.Equal(ExecutionResult.Completed, spectrum.ExecuteFrame());
    }

    [Fact]
    public void LoadsTapsThroughTheTapePath()
    {
        var code = Assembled.Regions.Single().ToArray();
        var spectrum = ZXSpectrum.Create48k();
        // Started with no tape in, the player waits for one.
        spectrum.TapePlayer.Start();
        // 100 frames with no tape in.
        spectrum.ExecuteFrames(100);

        // A second tape in the same machine loads as the first.
        foreach (var bytes in new[] { code, code.Reverse().ToArray() })
        {
            // A code header, then the data block with flag FFh, loaded at 8000h.
            spectrum.TapePlayer.InsertTape((ZXSpectrumTapeFile)TapFormat.Instance.Read([.. TapTests.CodeHeader("prog", (ushort)bytes.Length, 0x8000), .. TapTests.Block([0xFF, .. bytes])]));

            // The installed ROM takes keywords letter by letter (StartLoadingTape presses the 48K ROM's keyword key J).
            foreach (var key in new[] { Keys.L, Keys.O, Keys.A, Keys.D, Keys.Space, Keys.QuotationMark, Keys.QuotationMark, Keys.Space, Keys.C, Keys.O, Keys.D, Keys.E, Keys.Enter })
            {
                spectrum.Keyboard.Pressed = key;
                // Each key is held for 5 frames and released for 5, so the ROM sees separate key
                // strokes.
                spectrum.ExecuteFrames(5);
                spectrum.Keyboard.Pressed = Keys.None;
                spectrum.ExecuteFrames(5);
            }
            // 450 frames give the loader time to read the whole tape.
            spectrum.ExecuteFrames(450);

            Assert.True(spectrum.TapePlayer.IsPlaying);
            Assert.Equal(bytes, spectrum.Memory.AsSpan(0x8000, bytes.Length).ToArray());
        }
    }

    [Fact]
    public void DumpWritesRegistersDisassemblyAndScreenshot()
    {
        var spectrum = LoadProgram(ZXSpectrum.Create48k());
        spectrum.RunUntilAddressReached(Beep);

        var html = spectrum.Dump().ToHtml();

        Assert.Contains("<th>PC</th><td>0x8016</td>", html);
        Assert.Contains("<td>0x8016</td><td>LD A, $12</td>", html);
        // "Qk" is how base64 starts the bytes "BM", the BMP signature.
        Assert.Contains("data:image/bmp;base64,Qk", html);
        // No {name} placeholder is left unfilled.
        Assert.DoesNotMatch(@"\{[A-Za-z0-9']+\}", html);
        // The exception text is HTML-escaped.
        Assert.Contains("at Program.&lt;Main&gt;$(String[] args)", spectrum.Dump(new Exception("at Program.<Main>$(String[] args)")).ToHtml());

        // Four opcodes from OUT (FEh),A to the JR: the other rows are empty.
        spectrum.RunUntilAddressReached(0x8020);
        Assert.DoesNotMatch(@"\{[A-Za-z0-9']+\}", spectrum.Dump().ToHtml());
    }

    private static ZXSpectrum LoadProgram(ZXSpectrum spectrum)
    {
        Assert.Empty(Assembled.Errors);
        var memory = new Memory();
        memory.Load(Assembled);
        var snapshot = Z80V1File.Create48k(memory.AsSpan(), compress: true);
        snapshot.Header.Registers.PC = 0x8000;
        snapshot.Header.Registers.SP = 0xFF00;
        // A unique temporary file, deleted in finally, so loading goes through the path-based
        // Load.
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
        // CHARS holds the font address less 256, so adding 256 gives character 32, the space.
        var font = spectrum.Memory.ReadWord(0x5C36) + 256;
        var text = new StringBuilder();
        for (var column = 0; column < 32; column++)
        {
            var cell = Enumerable.Range(0, 8)
                .Select(line => spectrum.Memory.ReadByte(0x4000 + ((row & 0x18) << 8) + (line << 8) + ((row & 7) << 5) + column))
                .ToArray();
            // Codes 0-95 stand for characters 32-127; -1, when none match, becomes '?'.
            var code = Enumerable.Range(0, 96).FirstOrDefault(c => Enumerable.Range(0, 8).All(line => spectrum.Memory.ReadByte(font + c * 8 + line) == cell[line]), -1);
            text.Append(code < 0 ? '?' : (char)(code + 32));
        }

        return text.ToString();
    }
}
