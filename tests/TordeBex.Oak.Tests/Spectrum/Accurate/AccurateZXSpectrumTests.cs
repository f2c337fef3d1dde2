using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Machines.ZXSpectrum;
using TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;
using Xunit;

namespace TordeBex.Oak.Tests.Spectrum.Accurate;

public class AccurateZXSpectrumTests
{
    private const ushort ProgramStart = 0x8000;

    /// <summary>
    /// A fresh machine at frame T-state 0 with interrupts off and PC at the program (uncontended RAM).
    /// </summary>
    private static AccurateZXSpectrum Machine(params byte[] program)
    {
        var spectrum = (AccurateZXSpectrum)ZXSpectrum.Create48k(EmulatorType.Accurate);
        program.CopyTo(spectrum.Memory.AsSpan(ProgramStart, program.Length));
        spectrum.Cpu.Registers.PC = ProgramStart;
        return spectrum;
    }

    /// <summary>
    /// Exactly tStates T-states of LD A,0 (3E 00, 7 T) and NOP (00, 4 T), all uncontended.
    /// </summary>
    private static byte[] Filler(int tStates)
    {
        var loads = 0;
        while ((tStates - 7 * loads) % 4 != 0)
        {
            loads++;
        }

        return [.. Enumerable.Repeat<byte[]>([0x3E, 0x00], loads).SelectMany(b => b), .. new byte[(tStates - 7 * loads) / 4]];
    }

    private static ulong RunUntilInstructionAt(AccurateZXSpectrum spectrum, int address)
    {
        while (!spectrum.Z80.IsAtInstructionBoundary || spectrum.Z80.Registers.PC != address)
        {
            spectrum.Run(1);
        }

        return spectrum.Cpu.TStates;
    }

    [Fact]
    public void Boots_the_ROM_to_the_same_screen_as_the_Fast_machine()
    {
        var accurate = ZXSpectrum.Create48k(EmulatorType.Accurate);
        var fast = ZXSpectrum.Create48k(EmulatorType.Fast);

        accurate.ExecuteFrames(150);
        fast.ExecuteFrames(150);

        Assert.Contains(accurate.ScreenMemory[..6144].ToArray(), b => b != 0);
        Assert.Equal(fast.ScreenMemory.ToArray(), accurate.ScreenMemory.ToArray());
    }

    [Fact]
    public void Interrupts_come_69888_T_states_apart()
    {
        // LD A,FEh; LD I,A; IM 2; EI; loop: HALT; JR loop. The vector table FE00h-FF00h is all FDh,
        // so whatever the bus holds the handler is EI; RET at FDFDh.
        var spectrum = Machine(0x3E, 0xFE, 0xED, 0x47, 0xED, 0x5E, 0xFB, 0x76, 0x18, 0xFD);
        spectrum.Memory.AsSpan(0xFE00, 257).Fill(0xFD);
        new byte[] { 0xFB, 0xC9 }.CopyTo(spectrum.Memory.AsSpan(0xFDFD, 2));
        var interrupts = new List<ulong>();
        while (interrupts.Count < 6)
        {
            interrupts.Add(RunUntilInstructionAt(spectrum, 0xFDFD));
            spectrum.Run(1);
        }

        // A halted CPU takes the interrupt at the end of a 4 T-state halted cycle, and this loop is
        // 1 T-state off that rhythm per frame, so the phase comes round again every 4 frames.
        Assert.Equal(4 * 69888UL, interrupts[5] - interrupts[1]);
    }

    /// <summary>
    /// LD A,(4000h) takes 13 T-states (pc:4, pc+1:3, pc+2:3, nn:3); its read of contended memory
    /// starts 10 T-states in and waits 6,5,4,3,2,1,0,0 from T-state 14335, for 128 T-states of
    /// each of the 192 lines 224 T-states apart.
    /// </summary>
    [Theory]
    [InlineData(14334, 0)]
    [InlineData(14335, 6)]
    [InlineData(14336, 5)]
    [InlineData(14341, 0)]
    [InlineData(14343, 6)]
    [InlineData(14335 + 128, 0)]
    [InlineData(14335 + 191 * 224 + 3, 3)]
    [InlineData(14335 + 192 * 224, 0)]
    public void Contended_read_waits_the_48K_delay(int readTState, int delay)
    {
        byte[] program = [.. Filler(readTState - 10), 0x3A, 0x00, 0x40];
        var spectrum = Machine(program);

        var tStates = RunUntilInstructionAt(spectrum, ProgramStart + program.Length);

        Assert.Equal((ulong)(readTState + 3 + delay), tStates);
    }

    /// <summary>
    /// IN A,(n) takes 11 T-states (pc:4, pc+1:3, port:4), the port cycle starting 7 T-states in, at
    /// 14335 here. A port whose high byte is 40h-7Fh waits at T1; an even port waits once more at T2
    /// (C:1,C:3 or N:1,C:3), an odd one at every T-state (C:1 x 4) or never (N:4).
    /// </summary>
    [Theory]
    [InlineData(0x00, 0xFF, 0)]
    [InlineData(0x00, 0xFE, 5)]
    [InlineData(0x40, 0xFE, 6)]
    [InlineData(0x40, 0xFF, 12)]
    public void Port_read_waits_the_48K_IO_delay(byte high, byte low, int delay)
    {
        // LD A,high (7 T), then IN A,(low).
        byte[] program = [.. Filler(14335 - 7 - 7), 0x3E, high, 0xDB, low];
        var spectrum = Machine(program);

        var tStates = RunUntilInstructionAt(spectrum, ProgramStart + program.Length);

        Assert.Equal((ulong)(14335 - 7 + 11 + delay), tStates);
    }

    /// <summary>
    /// IN A,(FFh) with A = 0 reads port 00FFh, which nothing answers: the floating bus gives the
    /// byte the ULA fetches for the display at that T-state (pixel, attribute, pixel, attribute,
    /// then 4 idle T-states) and FFh in the border.
    /// </summary>
    [Theory]
    [InlineData(1000, 0xFF)]
    [InlineData(14338, 0x11)]
    [InlineData(14339, 0x22)]
    [InlineData(14340, 0x33)]
    [InlineData(14342, 0xFF)]
    public void Floating_bus_reads_the_display_fetch(int fetchTState, byte expected)
    {
        // XOR A (4 T) then IN A,(FFh), whose port read samples the bus 10 T-states in.
        byte[] program = [.. Filler(fetchTState - 4 - 10), 0xAF, 0xDB, 0xFF];
        var spectrum = Machine(program);
        new byte[] { 0x11, 0x33 }.CopyTo(spectrum.Memory.AsSpan(0x4000, 2));
        spectrum.Memory[0x5800] = 0x22;

        RunUntilInstructionAt(spectrum, ProgramStart + program.Length);

        Assert.Equal(expected, spectrum.Z80.Registers.A);
    }

    [Fact]
    public void Breakpoint_at_the_starting_PC_stops_before_it_runs_and_the_next_run_resumes()
    {
        var spectrum = Machine(0x3E, 0x01);
        using var _ = spectrum.Cpu.Breakpoints.Register(ProgramStart, () => AfterBreakpoint.Stop);

        Assert.Equal(ExecutionResult.BreakpointStop, spectrum.ExecuteFrame());
        Assert.Equal((0UL, ProgramStart), (spectrum.Cpu.TStates, spectrum.Cpu.Registers.PC));
        Assert.Equal(ExecutionResult.Completed, spectrum.ExecuteFrame());
    }

    [Fact]
    public void State_restored_mid_frame_runs_on_identically()
    {
        var spectrum = ZXSpectrum.Create48k(EmulatorType.Accurate);
        spectrum.ExecuteFrames(20);
        spectrum.Run(12345);

        var copy = spectrum.Copy();
        spectrum.ExecuteFrames(2);
        copy.ExecuteFrames(2);

        Assert.Equal(spectrum.Cpu.TStates, copy.Cpu.TStates);
        Assert.Equal(spectrum.Cpu.Registers.PC, copy.Cpu.Registers.PC);
        Assert.Equal(spectrum.Cpu.Registers.AF, copy.Cpu.Registers.AF);
        Assert.Equal(spectrum.Memory.AsSpan().ToArray(), copy.Memory.AsSpan().ToArray());
        Assert.Equal(spectrum.Screen.Image.RawData.ToArray(), copy.Screen.Image.RawData.ToArray());
    }
}
