using TordeBex.OakCpu.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.Cpu.Step;

public class StepEmulatorTests
{
    // A loop storing running sums, then a subroutine copying one of them: 250 T-states.
    private static readonly byte[] SumsProgram =
    [
        0x31, 0x00, 0x80, // 0000 LD SP,0x8000      10
        0x21, 0x00, 0x90, // 0003 LD HL,0x9000      10
        0x06, 0x05,       // 0006 LD B,5             7
        0xAF,             // 0008 XOR A              4
        0x80,             // 0009 loop: ADD A,B      4
        0x77,             // 000A LD (HL),A          7
        0x23,             // 000B INC HL             6
        0x10, 0xFB,       // 000C DJNZ loop          13 / 8
        0xCD, 0x12, 0x00, // 000E CALL 0x0012        17
        0x76,             // 0011 HALT
        0xF5,             // 0012 PUSH AF            11
        0x3A, 0x02, 0x90, // 0013 LD A,(0x9002)      13
        0x32, 0x10, 0x90, // 0016 LD (0x9010),A      13
        0xF1,             // 0019 POP AF             10
        0xC9              // 001A RET                10
    ];

    [Fact]
    public void ProgramEndsWithTheManualsRegistersMemoryAndTStates()
    {
        var machine = new StepMachine(SumsProgram);

        var tStates = machine.RunToHalt();

        var registers = machine.Cpu.Registers;
        Assert.Equal(250, tStates);
        Assert.Equal((0x0F, 0x08, 0x0000, 0x9005, 0x8000, 0x0012), (registers.A, registers.F, registers.BC, registers.HL, registers.SP, registers.PC));
        Assert.Equal(new byte[] { 5, 9, 12, 14, 15 }, machine.Memory[0x9000..0x9005]);
        Assert.Equal(12, machine.Memory[0x9010]);
        Assert.Equal(new byte[] { 0x08, 0x0F, 0x11, 0x00 }, machine.Memory[0x7FFC..0x8000]);
    }

    [Fact]
    public void PrefixedGroupsEndWithTheManualsResults()
    {
        var machine = new StepMachine(
            0xDD, 0x21, 0x00, 0x90, // LD IX,0x9000       14
            0xFD, 0x21, 0x10, 0x90, // LD IY,0x9010       14
            0xDD, 0x36, 0x02, 0x81, // LD (IX+2),0x81     19
            0xDD, 0xCB, 0x02, 0x06, // RLC (IX+2)         23
            0xFD, 0xCB, 0xFF, 0xC6, // SET 0,(IY-1)       23
            0x21, 0x02, 0x90,       // LD HL,0x9002       10
            0xCB, 0x46,             // BIT 0,(HL)         12
            0x11, 0x20, 0x90,       // LD DE,0x9020       10
            0x01, 0x03, 0x00,       // LD BC,3            10
            0xED, 0xB0,             // LDIR               21 + 21 + 16
            0xDD, 0x7E, 0x02,       // LD A,(IX+2)        19
            0xFD, 0x86, 0xF2,       // ADD A,(IY-14)      19
            0xED, 0x44,             // NEG                8
            0x76);                  // HALT

        var tStates = machine.RunToHalt();

        var registers = machine.Cpu.Registers;
        Assert.Equal(239, tStates);
        Assert.Equal((0xFA, 0xBB, 0x0000, 0x9023, 0x9005), (registers.A, registers.F, registers.BC, registers.DE, registers.HL));
        Assert.Equal(new byte[] { 0x03, 0x00, 0x00 }, machine.Memory[0x9020..0x9023]);
        Assert.Equal(0x01, machine.Memory[0x900F]);
    }

    /// <summary>
    /// One letter per T-state: O opcode read, R memory read, W memory write, I port read, P port
    /// write. Memory cycles act on T1, port cycles on T2, as the manual's timing diagrams place
    /// the address and the IORQ.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0x36, 0x55 }, "O...R..W..")]                    // LD (HL),n
    [InlineData(new byte[] { 0xD3, 0xFE }, "O...R...P..")]                   // OUT (n),A
    [InlineData(new byte[] { 0xDB, 0xFE }, "O...R...I..")]                   // IN A,(n)
    [InlineData(new byte[] { 0xC5 }, "O....W..W..")]                         // PUSH BC
    [InlineData(new byte[] { 0xCD, 0x00, 0x10 }, "O...R..R...W..W..")]       // CALL nn
    [InlineData(new byte[] { 0x10, 0xFE }, "O....R.......")]                 // DJNZ, taken
    [InlineData(new byte[] { 0xCB, 0x06 }, "O...O...R...W..")]               // RLC (HL)
    [InlineData(new byte[] { 0xED, 0xB0 }, "O...O...R..W.........")]         // LDIR, repeating
    [InlineData(new byte[] { 0xDD, 0x7E, 0x05 }, "O...O...R.......R..")]     // LD A,(IX+5)
    [InlineData(new byte[] { 0xDD, 0xCB, 0x05, 0x46 }, "O...O...R..R....R...")] // BIT 0,(IX+5)
    public void BusShowsTheCyclesAtTheManualsTStates(byte[] program, string expected)
    {
        var machine = new StepMachine(program);

        Assert.Equal(expected + "O", machine.Trace(expected.Length + 1));
    }

    [Fact]
    public void AddressAndPinsFollowEachTState()
    {
        var machine = new StepMachine(0x34); // INC (HL)
        machine.Cpu.Registers.HL = 0x4000;
        machine.Cpu.Registers.IR = 0x3F00;
        var addresses = new List<ushort>();
        var pins = new List<Z80Pins>();

        for (var i = 0; i < 11; i++)
        {
            machine.Step();
            addresses.Add(machine.Cpu.Address);
            pins.Add(machine.Cpu.Pins);
        }

        // pc:4 (refresh shows IR before R counts up), hl:3, hl:1, hl:3; MREQ is still off on each memory cycle's first T-state.
        Assert.Equal(new ushort[] { 0, 0, 0x3F00, 0x3F00, 0x4000, 0x4000, 0x4000, 0x4000, 0x4000, 0x4000, 0x4000 }, addresses);
        const Z80Pins mreq = Z80Pins.MREQ;
        Assert.Equal(
            [Z80Pins.M1, Z80Pins.M1 | mreq | Z80Pins.RD, mreq | Z80Pins.RFSH, mreq | Z80Pins.RFSH, Z80Pins.None, mreq | Z80Pins.RD, mreq | Z80Pins.RD, Z80Pins.None, Z80Pins.None, mreq | Z80Pins.WR, mreq | Z80Pins.WR],
            pins);
    }

    [Fact]
    public void StateSavedAtAnyTStateRunsOnIdentically()
    {
        var whole = new StepMachine(SumsProgram);
        var total = whole.RunToHalt();

        for (var tState = 1; tState < total; tState++)
        {
            var first = new StepMachine(SumsProgram);
            while (first.TStates < tState)
            {
                first.Step();
            }

            var saved = new byte[Z80StepEmulator.SerializedSize];
            first.Cpu.Serialize(saved);
            var second = new StepMachine();
            first.Memory.CopyTo(second.Memory, 0);
            second.Cpu = Z80StepEmulator.Deserialize(saved);
            second.TStates = tState;

            Assert.Equal(total, second.RunToHalt());
            Assert.Equal(whole.Cpu.Registers.AF, second.Cpu.Registers.AF);
            Assert.Equal(whole.Cpu.Registers.PC, second.Cpu.Registers.PC);
            Assert.Equal(whole.Memory, second.Memory);
        }
    }

    /// <summary>
    /// In IM 0 the bus's 0xFF is RST 38, which takes the same 13 T-states as IM 1.
    /// </summary>
    [Theory]
    [InlineData(0x46)] // IM 0
    [InlineData(0x56)] // IM 1
    public void HaltedCpuTakesAnInterruptWithItsAcknowledgeCycle(byte interruptMode)
    {
        var machine = new StepMachine(
            0xED, interruptMode, // IM 0 / IM 1
            0xFB,                // EI
            0x76);               // HALT
        machine.Cpu.Registers.SP = 0x8000;
        machine.RunToHalt();

        machine.Cpu.Interrupts.Interrupt = true;
        // The rest of the halted fetch, the 13 T-states of the acknowledge and pushes, then the
        // fetch at 0x0038.
        var trace = machine.Trace(17);

        Assert.Equal("....." + "I....W..W..O", trace);
        Assert.Equal((0x0039, 0x7FFE), (machine.Cpu.Registers.PC, machine.Cpu.Registers.SP));
        Assert.Equal(new byte[] { 0x04, 0x00 }, machine.Memory[0x7FFE..0x8000]);
        Assert.False(machine.Cpu.Interrupts.Halted);
        Assert.False(machine.Cpu.Interrupts.IFF1);
    }

    [Fact]
    public void InterruptTakenAtAHaltLeavesTheHaltedState()
    {
        var machine = new StepMachine(
            0xED, 0x56, // IM 1     8
            0xFB,       // EI       4
            0x76);      // HALT     4, then the interrupt: 13
        machine.Cpu.Registers.SP = 0x8000;
        machine.Cpu.Interrupts.Interrupt = true;

        var trace = machine.Trace(8 + 4 + 4 + 13 + 1);

        Assert.Equal("O...O..." + "O..." + "O..." + "..I....W..W.." + "O", trace);
        Assert.Equal(0x0039, machine.Cpu.Registers.PC);
        Assert.Equal(new byte[] { 0x04, 0x00 }, machine.Memory[0x7FFE..0x8000]);
        Assert.False(machine.Cpu.Interrupts.Halted);
    }

    [Fact]
    public void IM2InterruptWaitsOneInstructionAfterEIAndJumpsThroughTheVector()
    {
        var machine = new StepMachine(
            0xED, 0x5E, // IM 2                 8
            0xFB,       // EI                   4
            0x3E, 0x01, // LD A,1               7
            0x3E, 0x02, // LD A,2
            0x76);      // HALT
        machine.Cpu.Registers.SP = 0x8000;
        machine.Cpu.Registers.I = 0x80;
        machine.Memory[0x80FF] = 0x00; // The bus reads 0xFF: the vector is at 0x80FF.
        machine.Memory[0x8100] = 0x90;
        machine.Memory[0x9000] = 0x76; // HALT
        machine.Cpu.Interrupts.Interrupt = true;

        var tStates = machine.RunToHalt();

        Assert.Equal(8 + 4 + 7 + 19, tStates);
        Assert.Equal((0x01, 0x9001), (machine.Cpu.Registers.A, machine.Cpu.Registers.PC));
        Assert.Equal(new byte[] { 0x05, 0x00 }, machine.Memory[0x7FFE..0x8000]);
    }

    /// <summary>
    /// With INT held, DI and IM n act before the interrupt is sampled at their end: EI; DI; HALT
    /// halts, and IM 2 after IM 1 enters through the vector (19 T-states), not at 0x0038 (13).
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0xFB, 0xF3, 0x76 }, 4 + 4, 0x0003)]                         // EI; DI; HALT
    [InlineData(new byte[] { 0xED, 0x56, 0xFB, 0xED, 0x5E, 0x76 }, 8 + 4 + 8 + 19, 0x9001)] // IM 1; EI; IM 2; HALT
    public void DIAndIMTakeEffectBeforeTheInterruptIsSampled(byte[] program, long tStates, int pc)
    {
        var machine = new StepMachine(program);
        machine.Cpu.Registers.SP = 0x8000;
        machine.Cpu.Registers.I = 0x80;
        machine.Memory[0x0038] = 0x76; // HALT
        machine.Memory[0x8100] = 0x90; // The vector at 0x80FF: 0x9000.
        machine.Memory[0x9000] = 0x76; // HALT
        machine.Cpu.Interrupts.Interrupt = true;

        Assert.Equal((tStates, pc), (machine.RunToHalt(), (int)machine.Cpu.Registers.PC));
    }

    /// <summary>
    /// An accepted interrupt is an instruction of its own: the call that takes it ends at the routine.
    /// </summary>
    [Theory]
    [InlineData(0x56, 13)] // IM 1
    [InlineData(0x5E, 19)] // IM 2, through the vector at 0x80FF
    public void ExecuteInstructionEndsAnInterruptAtItsRoutine(byte interruptMode, int acknowledgeTStates)
    {
        var machine = new StepMachine(
            0x31, 0x00, 0xF0,    // LD SP,F000h
            0xED, interruptMode, // IM 1 / IM 2
            0xFB,                // EI
            0x76);               // HALT
        machine.Cpu.Registers.I = 0x80;
        machine.Memory[0x80FF] = 0x38;
        (machine.Memory[0x0038], machine.Memory[0x0039], machine.Memory[0x003A]) = (0x04, 0x0E, 0x07); // INC B; LD C,7
        machine.Cpu.Interrupts.Interrupt = true;

        var calls = new List<(int, int)>();
        while (machine.Cpu.Registers.PC is not (0x0039 or 0x003B))
        {
            var tStates = 0;
            machine.Cpu.ExecuteInstruction(machine.Answer, () => tStates++);
            calls.Add((tStates, machine.Cpu.Registers.PC));
        }

        Assert.Equal([(acknowledgeTStates, 0x0038), (4, 0x0039)], calls[^2..]);
    }
}
