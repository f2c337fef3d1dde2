/*
 * Drives an OakCpu Z80InstructionEmulator as the fast emulator's CPU, one instruction per Step.
 * Each step first evaluates breakpoints at PC. FastZ80Interrupts then puts any queued interrupt on
 * the core's line. Next, one instruction runs with a BusHandler that routes opcode and memory
 * traffic to Memory and port traffic to IO, and its T-states are added to TStates. Registers and
 * interrupt flags are wrappers over the same core. Binary serialization stores TStates, the core's
 * 41-byte register image, the queued-interrupt flag and memory, in that order.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Fast;

internal sealed class FastZ80 : Cpu.Z80
{
    private readonly Z80InstructionEmulator z80;
    private readonly FastZ80Interrupts interrupts;

    /// <summary>
    /// A fresh Memory gets addresses 0 to 16383 as its ROM area.
    /// </summary>
    internal FastZ80()
        : this(new Z80InstructionEmulator(), new Memory { RomArea = (0, 16383 )})
    {
    }

    private FastZ80(Z80InstructionEmulator z80, Memory memory)
        : this(z80, new FastZ80Interrupts(z80), memory)
    {
    }

    /// <summary>
    /// The same FastZ80Interrupts instance goes to the base class and is kept here, so the base and
    /// Step share one queued-interrupt state.
    /// </summary>
    private FastZ80(Z80InstructionEmulator z80, FastZ80Interrupts interrupts, Memory memory)
        : base(new OakCpuZ80Registers(z80.Registers), interrupts, new Breakpoints())
    {
        this.z80 = z80;
        this.interrupts = interrupts;
        Memory = memory;
    }

    #region BinarySerializable

    protected override bool TryGetBinarySerializedSize(out int size)
    {
        if (!((IBinarySerializable)Memory).TryGetSerializedSize(out var memorySize))
        {
            size = 0;
            return false;
        }

        // The size is 8 bytes for the ulong TStates, 41 for the register image, one bool for the
        // queued flag, then memory. It must match the write order in BinarySerialize. If memory
        // cannot report its size, the total is unknown and false is returned.
        size = 8 + 41 + sizeof(bool) + memorySize;
        return true;
    }

    protected override void BinarySerialize<TWriter>(ref TWriter writer)
    {
        writer.Write(TStates);

        var registers = new byte[41];
        z80.Serialize(registers);
        writer.Write(registers);

        writer.Write(interrupts.IsQueued);
        Memory.Serialize(ref writer);
    }

    /// <summary>
    /// Fields are read in the order BinarySerialize wrote them. RestoreInterruptQueued also drops
    /// the core's interrupt line, so a restored queued flag is reapplied on the next Step.
    /// </summary>
    protected override void BinaryRestore<TReader>(ref TReader reader)
    {
        TStates = reader.ReadUInt64();

        var registers = new byte[41];
        reader.Read(registers);
        z80.Restore(registers);

        interrupts.RestoreInterruptQueued(reader.ReadBool());
        Memory.Restore(ref reader);
    }

    #endregion

    internal InputOutput IO { get; } = new();

    public override EmulatorType Type => EmulatorType.Fast;

    public override ulong TStates { get; set; }

    public override TextWriter? DebugOutput { get; set; }

    internal Memory Memory { get; }

    internal void Reset()
    {
        z80.Reset();
        interrupts.Reset();
        TStates = 0;
    }

    internal ExecutionResult Step(out int tStatesElapsed)
    {
        // Breakpoints are checked before interrupts are applied or any instruction runs. A Stop
        // therefore leaves the CPU state untouched and reports zero T-states.
        var afterBreakpoint = Breakpoints.Evaluate(z80.Registers.PC);
        switch (afterBreakpoint)
        {
            case AfterBreakpoint.Execute:
                break;
            case AfterBreakpoint.Stop:
                tStatesElapsed = 0;
                return ExecutionResult.BreakpointStop;
            default:
                throw new NotSupportedException($"The {nameof(AfterBreakpoint)} value {afterBreakpoint} is not supported.");
        }

        // This must come before ExecuteInstruction, so that an interrupt queued since the last
        // step reaches the core in time for this instruction.
        interrupts.Apply();

        // The handler is a struct built for each step and passed by ref to the core, so no heap
        // object is created per instruction.
        var busHandler = new BusHandler(z80, Memory, IO);

        tStatesElapsed = z80.ExecuteInstruction(ref busHandler);
        TStates += (ulong)tStatesElapsed;

        return ExecutionResult.Completed;
    }

    /// <summary>
    /// Bridges the core's bus requests to the machine. For reads, it puts the byte in z80.Data for
    /// the core to take. For writes, it passes data on to memory or IO.
    /// </summary>
    private readonly struct BusHandler : IZ80BusHandler
    {
        private readonly Z80InstructionEmulator z80;
        private readonly Memory memory;
        private readonly InputOutput inputOutput;

        public BusHandler(Z80InstructionEmulator z80, Memory memory, InputOutput inputOutput)
        {
            this.z80 = z80;
            this.memory = memory;
            this.inputOutput = inputOutput;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnActionRequired(ActionRequired actionRequired, ushort address, byte data)
        {
            // Opcode and memory accesses are handled here. Every other value, including None,
            // falls through to HandleInputOutput.
            switch (actionRequired)
            {
                case ActionRequired.OpcodeRead:
                case ActionRequired.MemoryRead:
                    z80.Data = memory.ReadByte(address);
                    break;
                case ActionRequired.MemoryWrite:
                    memory.WriteByte(address, data);
                    break;
                default:
                    HandleInputOutput(actionRequired, address, data);
                    break;
            }
        }

        private void HandleInputOutput(ActionRequired actionRequired, ushort address, byte data)
        {
            switch (actionRequired)
            {
                case ActionRequired.None:
                    break;
                case ActionRequired.IORead:
                    z80.Data = inputOutput.Read(address);
                    break;
                case ActionRequired.IOWrite:
                    inputOutput.Write(address, data);
                    break;
                default:
                    // An action value not handled by either switch throws instead of being
                    // ignored.
                    throw new NotSupportedException($"The {nameof(ActionRequired)} value {actionRequired} is not supported.");
            }
        }
    }
}
