/*
 * Compares the step core (StepMachine, whose T-states are counted by the callback) with
 * Z80InstructionEmulator on single instructions. For each prefix and each of the 256 following
 * bytes, three trials fill memory with seeded random bytes and place prefix plus opcode at 1000h.
 * Both cores get the same registers, run one instruction each, and must then match in registers,
 * memory, port writes and T-states.
 */
using TordeBex.OakCpu.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.Cpu.Step;

public class CoresAgreeTests
{
    private readonly struct Bus(Z80InstructionEmulator cpu, byte[] memory, List<(ushort, byte)> outputs) : IZ80BusHandler
    {
        public void OnActionRequired(ActionRequired actionRequired, ushort address, byte data)
        {
            if (actionRequired is ActionRequired.OpcodeRead or ActionRequired.MemoryRead or ActionRequired.IORead)
            {
                // Port reads return the address XOR 5Ah truncated to a byte, the same formula
                // ReadPort gives the step core. Port writes are collected in order for comparison.
                cpu.Data = actionRequired == ActionRequired.IORead ? (byte)(address ^ 0x5A) : memory[address];
            }
            else if (actionRequired == ActionRequired.MemoryWrite)
            {
                memory[address] = data;
            }
            else if (actionRequired == ActionRequired.IOWrite)
            {
                outputs.Add((address, data));
            }
        }
    }

    /// <summary>
    /// Every opcode of every table, from random registers and memory, leaves both cores with the
    /// same registers, memory, port writes and T-states (prefix chains, HALT and EI left out).
    /// </summary>
    [Theory]
    [InlineData(new byte[0])]
    [InlineData(new byte[] { 0xCB })]
    [InlineData(new byte[] { 0xDD })]
    [InlineData(new byte[] { 0xED })]
    [InlineData(new byte[] { 0xFD })]
    [InlineData(new byte[] { 0xDD, 0xCB, 0x05 })]
    [InlineData(new byte[] { 0xFD, 0xCB, 0xFB })]
    public void StepCoreRunsEachInstructionAsTheInstructionCore(byte[] prefix)
    {
        // The seed depends on the prefix, so each case is reproducible: [DD] seeds 1 * 256 + DDh =
        // 477.
        var random = new Random(prefix.Length * 256 + prefix.FirstOrDefault());
        for (var opcode = 0; opcode < 256; opcode++)
        {
            // After no prefix or a DD/FD prefix, HALT, EI and further prefix bytes are skipped.
            if (prefix is [] or [0xDD] or [0xFD] && opcode is 0x76 or 0xFB or 0xCB or 0xDD or 0xED or 0xFD)
            {
                continue;
            }

            for (var trial = 0; trial < 3; trial++)
            {
                var memory = new byte[0x10000];
                random.NextBytes(memory);
                // Each core writes to its own copy of memory, and the two copies are compared
                // after the step.
                prefix.Append((byte)opcode).ToArray().CopyTo(memory, 0x1000);
                var stepMachine = new StepMachine();
                memory.CopyTo(stepMachine.Memory, 0);
                var fast = new Z80InstructionEmulator();
                foreach (var registers in new Z80Registers[] { fast.Registers, stepMachine.Cpu.Registers })
                {
                    (registers.AF, registers.BC, registers.DE, registers.HL) = ((ushort)(trial * 0x4D53), (ushort)trial, (ushort)0x9E3B, (ushort)0x4C21);
                    (registers.IX, registers.IY, registers.SP, registers.WZ, registers.IR, registers.PC) = (0xC0DE, 0x7A0B, 0x8123, 0x3344, 0x5566, 0x1000);
                }

                var outputs = new List<(ushort, byte)>();
                var bus = new Bus(fast, memory, outputs);
                var tStates = fast.ExecuteInstruction(ref bus);
                stepMachine.ReadPort = address => (byte)(address ^ 0x5A);
                var stepTStates = 0;
                stepMachine.Cpu.ExecuteInstruction(stepMachine.Answer, () => stepTStates++);

                Z80Registers a = fast.Registers, b = stepMachine.Cpu.Registers;
                // On failure, the message names the prefix and opcode in hex.
                Assert.True(
                    (a.AF, a.BC, a.DE, a.HL, a.IX, a.IY, a.SP, a.PC, a.WZ, a.IR, tStates) == (b.AF, b.BC, b.DE, b.HL, b.IX, b.IY, b.SP, b.PC, b.WZ, b.IR, stepTStates)
                    && memory.AsSpan().SequenceEqual(stepMachine.Memory) && outputs.SequenceEqual(stepMachine.Outputs),
                    $"{Convert.ToHexString(prefix)} {opcode:X2}");
            }
        }
    }
}
