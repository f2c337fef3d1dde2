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

    private sealed class Machine
    {
        public readonly Z80InstructionEmulator Cpu = new();
        public readonly byte[] Memory = new byte[0x10000];
        public readonly byte[] Ports = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();

        public Machine(byte[] program) => program.CopyTo(Memory, 0);

        public int Step()
        {
            var bus = new Bus(Cpu, Memory, Ports);
            return Cpu.ExecuteInstruction(ref bus);
        }
    }

    [Fact]
    public void Runs_a_program_to_its_halt()
    {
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
}
