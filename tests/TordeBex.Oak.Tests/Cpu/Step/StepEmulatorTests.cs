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
}
