using TordeBex.Oak.Stubs.Games;
using TordeBex.OakAsm.IO;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Serialization;
using Xunit;

namespace TordeBex.Oak.Tests.Emu;

public class Z80EmulatorTests
{
    private sealed class Keyboard : InputDevice
    {
        public readonly List<ushort> Reads = [];
        public override bool CanHandle(ushort port) => (port & 0xFF) == 0xFE;
        public override byte Read(ushort port)
        {
            Reads.Add(port);
            return 0x1F;
        }
    }

    private sealed class Border : OutputDevice
    {
        public readonly List<(ushort Port, byte Value)> Writes = [];
        public override bool CanHandle(ushort port) => (port & 0xFF) == 0xFF;
        public override void Write(ushort port, byte value) => Writes.Add((port, value));
    }

    private const ushort Halted = 0x8029;

    /// <summary>
    /// Sums four bytes in a DJNZ loop, calls a subroutine (PUSH AF, ADD then DAA, POP AF, RET), copies the bytes with
    /// LDIR, reads port FEh, writes port FFh, tries to write HL into the ROM, then EI and HALT; the IM 1 handler at 0038h
    /// is INC E, EI, RET, returning to a second HALT.
    /// </summary>
    private const string Program = """
        org 38h
        inc e
        ei
        ret
        org 8000h
        ld sp,9000h
        im 1
        ld hl,data
        ld b,4
        xor a
        loop:
        add a,(hl)
        inc hl
        djnz loop
        ld (8110h),a
        call bcd
        ld hl,data
        ld de,8120h
        ld bc,4
        ldir
        in a,(0FEh)
        out (0FFh),a
        ld (40h),hl
        ei
        halt
        halt
        org 8040h
        bcd:
        push af
        ld a,38h
        add a,49h
        daa
        ld (8111h),a
        pop af
        ret
        org 8100h
        data:
        defb 11h,22h,33h,44h
        """;

    private static readonly Output Assembled = StandInImage.Assemble(Program);

    private static Z80Emulator Load(out Keyboard keyboard, out Border border)
    {
        Assert.Empty(Assembled.Errors);
        var emulator = new Z80Emulator();
        emulator.Memory.Load(Assembled);
        emulator.Memory.RomArea = (0x0000, 0x3FFF);
        emulator.Registers.PC = 0x8000;
        emulator.IO.AddDevice(keyboard = new Keyboard());
        emulator.IO.AddDevice(border = new Border());
        return emulator;
    }

    /// <summary>Runs to the first HALT, raises the interrupt and runs to the HALT the handler returns to.</summary>
    private static void RunWithInterrupt(Z80Emulator emulator)
    {
        emulator.Run();
        emulator.Interrupts.TriggerInterrupt();
        emulator.Run();
    }

    [Fact]
    public void ProgramLeavesRegistersFlagsMemoryAndTStatesAsTheManualGives()
    {
        var emulator = Load(out var keyboard, out var border);

        emulator.Run();
        // 39 set-up, 99 loop, 13 store, 17 CALL, 62 subroutine, 30 loads, 79 LDIR, 11 IN, 11 OUT, 16 LD (nn),HL, 4 EI, 4 HALT.
        Assert.Equal((385ul, Halted, (byte)0xA8), (emulator.TStates, emulator.Registers.PC, emulator.Registers.F));
        emulator.Interrupts.TriggerInterrupt();
        emulator.Run();

        var registers = emulator.Registers;
        // 13 for the IM 1 response, 4 INC E, 4 EI, 10 RET, 4 HALT.
        Assert.Equal(420ul, emulator.TStates);
        Assert.Equal((0x1F, 0x20, 0x0000, 0x8125, 0x8104, 0x9000, Halted + 1), (registers.A, registers.F, registers.BC, registers.DE, registers.HL, registers.SP, registers.PC));
        Assert.True(emulator.IsHalted);
        Assert.True(emulator.Interrupts.IFF1);
        Assert.Equal(InterruptMode.IM1, emulator.Interrupts.IM);
        // The sum 0xAA, DAA's 0x38 + 0x49 = 0x87, the copy, and the ROM left as it was.
        Assert.Equal(new byte[] { 0xAA, 0x87 }, emulator.Memory.AsSpan(0x8110, 2).ToArray());
        Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, emulator.Memory.AsSpan(0x8120, 4).ToArray());
        Assert.Equal(new byte[] { 0, 0 }, emulator.Memory.AsSpan(0x0040, 2).ToArray());
        Assert.Equal([(ushort)0xAAFE], keyboard.Reads);
        Assert.Equal([((ushort)0x1FFF, (byte)0x1F)], border.Writes);
    }

    [Theory]
    [InlineData(AfterBreakpoint.Stop, 0x8012, 151)]
    [InlineData(AfterBreakpoint.SkipThenStop, 0x8015, 168)]
    public void BreakpointStopsTheRunAtItsAddress(AfterBreakpoint after, ushort pc, ulong tStates)
    {
        var emulator = Load(out _, out _);
        using var breakpoint = emulator.Breakpoints.Register(0x8012, () => after);

        emulator.Run();

        // The CALL at 8012h pushed nothing either way.
        Assert.Equal((pc, tStates, (ushort)0x9000), (emulator.Registers.PC, emulator.TStates, emulator.Registers.SP));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SavedAndRestoredStateRunsOnToTheSameResult(bool throughStream)
    {
        var original = Load(out _, out _);
        original.RunUntilAddressReached(0x801E);
        Z80Emulator restored;
        if (throughStream)
        {
            using var stream = new MemoryStream();
            BinarySerializer.Serialize(original, stream);
            stream.Position = 0;
            restored = new Z80Emulator();
            BinarySerializer.Restore(restored, stream);
        }
        else
        {
            restored = BinarySerializer.Deserialize<Z80Emulator>(BinarySerializer.Serialize(original));
        }
        restored.IO.AddDevice(new Keyboard());
        restored.IO.AddDevice(new Border());

        RunWithInterrupt(original);
        RunWithInterrupt(restored);

        Assert.Equal(420ul, restored.TStates);
        Assert.Equal(original.Registers.ToString(), restored.Registers.ToString());
        Assert.Equal(original.Memory.AsSpan().ToArray(), restored.Memory.AsSpan().ToArray());
        Assert.Equal(original.Memory.RomArea, restored.Memory.RomArea);
    }

    [Fact]
    public void TraceWritesOneLinePerInstructionWithTheRegistersFromColumn25()
    {
        var emulator = Load(out _, out _);
        var trace = new StringWriter();
        emulator.DebugOutput = trace;

        emulator.Step();
        emulator.Step();

        var lines = trace.ToString().Split(Environment.NewLine);
        Assert.Equal(3, lines.Length);
        Assert.Equal(("0x8000: LD SP, $9000     PC 8000", "0x8003: IM 1             PC 8003"), (lines[0][..32], lines[1][..32]));
    }

    /// <summary>
    /// The acknowledge is an M1 cycle and advances R; an EI after the HALT does not hold off the interrupt.
    /// </summary>
    [Theory]
    [InlineData("ld a,r\nhalt", "", 0x08, 0x00, 0x003B)]
    [InlineData("inc c\nei\nret", "ei\ninc b\nhalt", 0x00, 0x01, 0x800A)]
    public void AnInterruptAtAHaltRunsTheRoutine(string routine, string afterHalt, int a, int c, int pc)
    {
        var assembled = StandInImage.Assemble($"org 38h\n{routine}\norg 8000h\nld sp,0F000h\nim 1\nei\nhalt\n{afterHalt}");
        var emulator = new Z80Emulator();
        emulator.Memory.Load(assembled);
        emulator.Registers.PC = 0x8000;

        RunWithInterrupt(emulator);

        Assert.Equal((a, c, pc), (emulator.Registers.A, emulator.Registers.C, (int)emulator.Registers.PC));
    }
}
