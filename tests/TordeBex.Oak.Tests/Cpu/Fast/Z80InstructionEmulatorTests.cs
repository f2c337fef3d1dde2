/*
 * Tests the instruction-at-a-time Z80 emulator against known results. A Machine owns 64K of
 * memory, 64K of ports filled with FFh, and the CPU. Each Step wraps these in a Bus and runs one
 * instruction through ExecuteInstruction, which reports each read and write to OnActionRequired
 * and returns the T-states taken. Run loads a hex program at 0, applies "NAME=hex" setup pairs by
 * reflection on Registers, steps until PC leaves the program, and then checks registers, memory
 * bytes and total T-states. Other tests cover a program that ends at HALT, interrupt acceptance in
 * IM 1 and IM 2, and serialization in the middle of a run.
 */
using System.Globalization;
using TordeBex.OakCpu.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.Cpu.Fast;

public class Z80InstructionEmulatorTests
{
    /// <summary>
    /// Memory and ports over 64K arrays; unused ports read 0xFF, like a floating bus.
    /// </summary>
    private readonly struct Bus(Z80InstructionEmulator cpu, byte[] memory, byte[] ports) : IZ80BusHandler
    {
        /// <summary>
        /// Read results go back through cpu.Data rather than a return value, and opcode and memory
        /// reads share one path. The port index is the full 16-bit address, so the same port number
        /// with different upper bytes lands on different entries. Actions not listed are ignored.
        /// </summary>
        public void OnActionRequired(ActionRequired actionRequired, ushort address, byte data)
        {
            switch (actionRequired)
            {
                case ActionRequired.OpcodeRead:
                case ActionRequired.MemoryRead:
                    cpu.Data = memory[address];
                    break;
                case ActionRequired.MemoryWrite:
                    memory[address] = data;
                    break;
                case ActionRequired.IORead:
                    cpu.Data = ports[address];
                    break;
                case ActionRequired.IOWrite:
                    ports[address] = data;
                    break;
            }
        }
    }

    /// <summary>
    /// Ports start at FFh, so IN from a port never written returns FFh; IN B,(C) relies on this
    /// when it expects B=FF.
    /// </summary>
    private sealed class Machine
    {
        public readonly Z80InstructionEmulator Cpu = new();
        public readonly byte[] Memory = new byte[0x10000];
        public readonly byte[] Ports = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();

        /// <summary>
        /// The program is copied into the machine's own array at address 0, so two machines built
        /// from one array do not share memory.
        /// </summary>
        public Machine(byte[] program) => program.CopyTo(Memory, 0);

        public int Step()
        {
            // The Bus is rebuilt for each step and passed by ref. It holds references to this
            // machine's arrays, so writes land in Memory and Ports.
            var bus = new Bus(Cpu, Memory, Ports);
            return Cpu.ExecuteInstruction(ref bus);
        }
    }

    [Fact]
    public void Runs_a_program_to_its_halt()
    {
        // The loop adds 10 + 9 + … + 1 = 55 into A, and the final PC of 000Ah is the byte after
        // the HALT at 0009h.
        var machine = new Machine(
        [
            0x06, 0x0A,       // LD B,10
            0xAF,             // XOR A
            0x80,             // loop: ADD A,B
            0x10, 0xFD,       // DJNZ loop
            0x32, 0x00, 0x80, // LD (8000h),A
            0x76,             // HALT
        ]);

        var tStates = 0;
        // The step that executes HALT sets Halted and still returns its 4 T-states, so the loop
        // counts it before stopping.
        while (!machine.Cpu.Interrupts.Halted)
        {
            tStates += machine.Step();
        }

        Assert.Equal(55, machine.Cpu.Registers.A);
        Assert.Equal(55, machine.Memory[0x8000]);
        Assert.Equal(0x000A, machine.Cpu.Registers.PC);
        // 7 + 4 + 10 * 4 + 9 * 13 + 8 + 13 + 4.
        Assert.Equal(193, tStates);
    }

    /// <summary>
    /// Runs the program at 0 until PC leaves it. Setup and expected values are "NAME=hex" pairs:
    /// a register of Registers, "(nnnn)" a byte of memory, "T" the T-states of the whole run.
    /// </summary>
    private static void Run(string program, string setup, string expected)
    {
        var machine = new Machine(Convert.FromHexString(program.Replace(" ", string.Empty)));
        var registers = machine.Cpu.Registers;
        foreach (var (name, value) in Pairs(setup))
        {
            // A name such as "(8000)" sets one memory byte, with its address parsed as hex.
            if (name.StartsWith('('))
            {
                machine.Memory[int.Parse(name[1..^1], NumberStyles.HexNumber)] = (byte)value;
            }
            else
            {
                // Other names are properties of Registers, and each value is converted to the
                // property's type, for example BC=1234 into a 16-bit register.
                var property = registers.GetType().GetProperty(name)!;
                property.SetValue(registers, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }

        var tStates = 0;
        // Steps until PC reaches the program's length in bytes, capped at 1000 steps. For LDIR
        // ("ED B0", 2 bytes), PC returns to 0 while BC is not zero, so three steps run: 21 + 21 +
        // 16 = 58 T-states. A jump or call to 1234h leaves after one step.
        for (var count = 0; machine.Cpu.Registers.PC < program.Replace(" ", string.Empty).Length / 2 && count < 1000; count++)
        {
            tStates += machine.Step();
        }

        foreach (var (name, value) in Pairs(expected))
        {
            // "T" compares the summed T-states, "(nnnn)" a memory byte, and any other name a
            // register read back by reflection.
            var actual = name == "T" ? tStates
                : name.StartsWith('(') ? machine.Memory[int.Parse(name[1..^1], NumberStyles.HexNumber)]
                : Convert.ToInt32(registers.GetType().GetProperty(name)!.GetValue(registers), CultureInfo.InvariantCulture);
            Assert.True(value == actual, $"{name}: expected {value:X2}, was {actual:X2}");
        }
    }

    /// <summary>
    /// Only T is decimal; all other values are hex, so "T=21" is 21 while "A=21" is 21h.
    /// </summary>
    private static IEnumerable<(string Name, int Value)> Pairs(string pairs) =>
        pairs.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split('='))
            .Select(pair => (pair[0], pair[0] == "T" ? int.Parse(pair[1], CultureInfo.InvariantCulture) : int.Parse(pair[1], NumberStyles.HexNumber)));

    /// <summary>
    /// ADD A,B with 7Fh + 01h gives 80h, and F=94h sets sign, half-carry and overflow. CALL with
    /// SP=0000 wraps to FFFEh and pushes the return address 0003h.
    /// </summary>
    [Theory]
    [InlineData("ADD A,B", "80", "A=7F B=01", "A=80 F=94 T=4")]
    [InlineData("CP 20h", "FE 20", "A=10", "A=10 F=A3 T=7")]
    [InlineData("INC (HL)", "34", "HL=8000 (8000)=FF F=01", "(8000)=00 F=51 T=11")]
    [InlineData("RLCA", "07", "A=81 F=C4", "A=03 F=C5 T=4")]
    [InlineData("ADD HL,BC", "09", "HL=0FFF BC=0001", "HL=1000 F=10 T=11")]
    [InlineData("PUSH BC / POP HL", "C5 E1", "BC=1234 SP=8000", "HL=1234 SP=8000 (7FFF)=12 (7FFE)=34 T=21")]
    [InlineData("LD (8000h),HL", "22 00 80", "HL=1234", "(8000)=34 (8001)=12 T=16")]
    [InlineData("CALL 1234h", "CD 34 12", "SP=0000", "PC=1234 SP=FFFE (FFFF)=00 (FFFE)=03 T=17")]
    [InlineData("JP (HL)", "E9", "HL=1234", "PC=1234 T=4")]
    public void Unprefixed_instructions(string mnemonic, string program, string setup, string expected)
    {
        // The mnemonic only names the case in the test output.
        _ = mnemonic;
        Run(program, setup, expected);
    }

    /// <summary>
    /// The undocumented SLL shifts left and sets bit 0: 80h becomes 01h with carry set.
    /// </summary>
    [Theory]
    [InlineData("RLC B", "CB 00", "B=80", "B=01 F=01 T=8")]
    [InlineData("SRL (HL)", "CB 3E", "HL=8000 (8000)=01", "(8000)=00 F=45 T=15")]
    [InlineData("BIT 7,H", "CB 7C", "H=80 F=01", "F=91 T=8")]
    [InlineData("SET 4,(HL)", "CB E6", "HL=8000 F=FF", "(8000)=10 F=FF T=15")]
    [InlineData("SLL A, undocumented", "CB 37", "A=80", "A=01 F=01 T=8")]
    public void CB_instructions(string mnemonic, string program, string setup, string expected)
    {
        _ = mnemonic;
        Run(program, setup, expected);
    }

    /// <summary>
    /// ED 4C must give exactly the same result and timing as NEG at ED 44.
    /// </summary>
    [Theory]
    [InlineData("LDIR", "ED B0", "HL=8000 DE=9000 BC=0003 (8000)=11 (8001)=22 (8002)=33", "(9000)=11 (9001)=22 (9002)=33 BC=0000 HL=8003 DE=9003 F=20 T=58")]
    [InlineData("NEG", "ED 44", "A=01", "A=FF F=BB T=8")]
    [InlineData("ADC HL,DE", "ED 5A", "HL=7FFF DE=0000 F=01", "HL=8000 F=94 T=15")]
    [InlineData("IN B,(C)", "ED 40", "BC=12FE", "B=FF F=AC T=12")]
    [InlineData("RLD", "ED 6F", "A=12 HL=8000 (8000)=34", "A=13 (8000)=42 F=00 T=18")]
    [InlineData("LD (8000h),SP", "ED 73 00 80", "SP=1234", "(8000)=34 (8001)=12 T=20")]
    [InlineData("NEG, the mirror ED 4C", "ED 4C", "A=01", "A=FF F=BB T=8")]
    public void ED_instructions(string mnemonic, string program, string setup, string expected)
    {
        _ = mnemonic;
        Run(program, setup, expected);
    }

    /// <summary>
    /// LD A,(IX-1) reads the displacement FF as -1, so IX=8001h reads 8000h. A DD before INC B adds
    /// 4 T-states to its 4.
    /// </summary>
    [Theory]
    [InlineData("LD IX,1234h", "DD 21 34 12", "", "IX=1234 T=14")]
    [InlineData("LD A,(IX-1)", "DD 7E FF", "IX=8001 (8000)=5A", "A=5A T=19")]
    [InlineData("LD (IY+2),99h", "FD 36 02 99", "IY=8000", "(8002)=99 T=19")]
    [InlineData("ADD IX,BC", "DD 09", "IX=0FFF BC=0001", "IX=1000 F=10 T=15")]
    [InlineData("INC (IY+5)", "FD 34 05", "IY=8000 (8005)=7F", "(8005)=80 F=94 T=23")]
    [InlineData("ADD A,(IX+3)", "DD 86 03", "IX=8000 (8003)=01 A=FF", "A=00 F=51 T=19")]
    [InlineData("EX (SP),IY", "FD E3", "SP=8000 (8000)=34 (8001)=12 IY=ABCD", "IY=1234 (8000)=CD (8001)=AB T=23")]
    [InlineData("LD IXH,0ABh, undocumented", "DD 26 AB", "IX=0012", "IX=AB12 T=11")]
    [InlineData("INC B after DD", "DD 04", "", "B=01 F=00 T=8")]
    public void DD_and_FD_instructions(string mnemonic, string program, string setup, string expected)
    {
        _ = mnemonic;
        Run(program, setup, expected);
    }

    /// <summary>
    /// R=02 expects two refresh increments across the four bytes. In the E form, IX=8003h with
    /// displacement FDh (-3) writes 8000h and copies the result into E.
    /// </summary>
    [Theory]
    [InlineData("SET 0,(IX+5)", "DD CB 05 C6", "IX=8000 (8005)=80", "(8005)=81 R=02 T=23")]
    [InlineData("SET 6,(IX-3),E, undocumented", "DD CB FD F3", "IX=8003", "(8000)=40 E=40 T=23")]
    [InlineData("RES 7,(IY+0)", "FD CB 00 BE", "IY=8000 (8000)=FF", "(8000)=7F T=23")]
    [InlineData("RLC (IY+1),A, undocumented", "FD CB 01 07", "IY=8000 (8001)=80", "(8001)=01 A=01 F=01 T=23")]
    [InlineData("BIT 0,(IX+2)", "DD CB 02 46", "IX=8000 (8002)=FE", "F=54 T=20")]
    public void DDCB_and_FDCB_instructions(string mnemonic, string program, string setup, string expected)
    {
        _ = mnemonic;
        Run(program, setup, expected);
    }

    [Theory]
    // IM 1: the acknowledge pushes the address after HALT and runs 0038h.
    [InlineData(0x56, 0x0038, 13)]
    // IM 2: the bus gives FFh, so the address is read from I * 256 + FFh = 80FFh.
    [InlineData(0x5E, 0x1234, 19)]
    public void HALT_waits_for_an_interrupt(byte imOpcode, int interruptPC, int acknowledgeTStates)
    {
        var machine = new Machine(
        [
            0xED, imOpcode, // IM 1 or IM 2
            0xFB,           // EI
            0x76,           // HALT
        ]);
        // The vector word 1234h at 80FFh/8100h is used only in IM 2.
        machine.Cpu.Registers.SP = 0x8000;
        machine.Cpu.Registers.I = 0x80;
        machine.Memory[0x80FF] = 0x34;
        machine.Memory[0x8100] = 0x12;

        // IM n, EI and HALT take 8 + 4 + 4 T-states.
        Assert.Equal(8 + 4 + 4, machine.Step() + machine.Step() + machine.Step());
        Assert.True(machine.Cpu.Interrupts.Halted);
        // While halted, each step takes 4 T-states and PC stays at 0004h, the byte after HALT.
        Assert.Equal(4, machine.Step());
        Assert.Equal(4, machine.Step());
        Assert.Equal(0x0004, machine.Cpu.Registers.PC);

        // The step during which Interrupt is held still takes 4 T-states. The next step performs
        // the acknowledge even though the line has already been dropped.
        machine.Cpu.Interrupts.Interrupt = true;
        Assert.Equal(4, machine.Step());
        machine.Cpu.Interrupts.Interrupt = false;
        Assert.Equal(acknowledgeTStates, machine.Step());

        // The acknowledge ends the halt, clears IFF1 and pushes 0004h, so SP goes from 8000h to
        // 7FFEh.
        Assert.False(machine.Cpu.Interrupts.Halted);
        Assert.False(machine.Cpu.Interrupts.IFF1);
        Assert.Equal(interruptPC, machine.Cpu.Registers.PC);
        Assert.Equal(0x7FFE, machine.Cpu.Registers.SP);
        Assert.Equal(0x04, machine.Memory[0x7FFE]);
        Assert.Equal(0x00, machine.Memory[0x7FFF]);
    }

    [Fact]
    public void State_restored_mid_program_runs_on_the_same()
    {
        byte[] program =
        [
            0x21, 0x00, 0x80, // LD HL,8000h
            0x06, 0x10,       // LD B,16
            0x78,             // loop: LD A,B
            0xCB, 0x27,       // SLA A
            0xDD, 0x8E, 0x00, // ADC A,(IX+0)
            0x77,             // LD (HL),A
            0x23,             // INC HL
            0x10, 0xF7,       // DJNZ loop
            0x76,             // HALT
        ];
        var first = new Machine(program);
        var tStates = 0;
        for (var step = 0; step < 20; step++)
        {
            tStates += first.Step();
        }

        // The CPU state is saved after 20 steps into a buffer of SerializedSize bytes and restored
        // into a second machine built from a copy of the first machine's memory.
        var state = new byte[Z80InstructionEmulator.SerializedSize];
        first.Cpu.Serialize(state);
        var second = new Machine(first.Memory);
        second.Cpu.Restore(state);
        // The second count starts at the snapshot's total so both totals can be compared at HALT.
        var secondTStates = tStates;

        while (!first.Cpu.Interrupts.Halted)
        {
            tStates += first.Step();
        }

        while (!second.Cpu.Interrupts.Halted)
        {
            secondTStates += second.Step();
        }

        // Both machines run on to HALT and must agree on memory, AF, HL, PC and T-states.
        Assert.Equal(first.Memory, second.Memory);
        Assert.Equal(first.Cpu.Registers.AF, second.Cpu.Registers.AF);
        Assert.Equal(first.Cpu.Registers.HL, second.Cpu.Registers.HL);
        Assert.Equal(first.Cpu.Registers.PC, second.Cpu.Registers.PC);
        Assert.Equal(tStates, secondTStates);
    }
}
