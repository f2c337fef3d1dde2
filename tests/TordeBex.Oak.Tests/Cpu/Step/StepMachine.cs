using Xunit;
using TordeBex.OakCpu.Z80;

namespace TordeBex.Oak.Tests.Cpu.Step;

/// <summary>
/// Drives Z80StepEmulator one T-state at a time over a 64K array and answers each bus request.
/// Ports read through ReadPort (0xFF by default); writes to ports are kept in Outputs.
/// </summary>
internal sealed class StepMachine
{
    public Z80StepEmulator Cpu = new();
    public readonly byte[] Memory = new byte[0x10000];
    public Func<ushort, byte> ReadPort = _ => 0xFF;
    public readonly List<(ushort Port, byte Value)> Outputs = [];
    public long TStates;

    public StepMachine(params byte[] program) => program.CopyTo(Memory, 0);

    public ActionRequired Step()
    {
        var action = Cpu.Step();
        TStates++;
        Answer(action);
        return action;
    }

    public void Answer(ActionRequired action)
    {
        switch (action)
        {
            case ActionRequired.OpcodeRead or ActionRequired.MemoryRead:
                Cpu.Data = Memory[Cpu.Address];
                break;
            case ActionRequired.MemoryWrite:
                Memory[Cpu.Address] = Cpu.Data;
                break;
            case ActionRequired.IORead:
                Cpu.Data = ReadPort(Cpu.Address);
                break;
            case ActionRequired.IOWrite:
                Outputs.Add((Cpu.Address, Cpu.Data));
                break;
        }
    }

    /// <summary>
    /// Runs until the program's closing HALT has entered the halted loop and returns the T-states
    /// before that HALT (its fetch and the first halted T-state, 5 in all, are left out).
    /// </summary>
    public long RunToHalt()
    {
        while (!Cpu.Interrupts.Halted)
        {
            Step();
            Assert.True(TStates < 100_000, "The program did not halt.");
        }

        return TStates - 5;
    }

    /// <summary>
    /// One letter per T-state for the bus action: O opcode read, R memory read, W memory write,
    /// I port read, P port write, '.' none.
    /// </summary>
    public string Trace(int tStates)
    {
        var trace = new char[tStates];
        for (var i = 0; i < tStates; i++)
        {
            trace[i] = Step() switch
            {
                ActionRequired.OpcodeRead => 'O',
                ActionRequired.MemoryRead => 'R',
                ActionRequired.MemoryWrite => 'W',
                ActionRequired.IORead => 'I',
                ActionRequired.IOWrite => 'P',
                _ => '.'
            };
        }

        return new string(trace);
    }
}
