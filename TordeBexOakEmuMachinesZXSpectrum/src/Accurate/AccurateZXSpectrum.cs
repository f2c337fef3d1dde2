/*
 * Runs a Spectrum model one T-state at a time. On each tick Ula.Step advances the contended Z80
 * and returns the bus action the CPU needs, and PerformActionRequired carries it out against
 * Memory, the IO device list or the ULA ports. The optional execution controller sees opcode
 * fetches and can override port reads. Breakpoints are checked only at instruction boundaries, and
 * only once for each new PC. The tape player and beeper advance one T-state per tick, and machine
 * state serialization stores only the ULA's state.
 */
using System;
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Serialization;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

internal sealed class AccurateZXSpectrum : ZXSpectrum
{
    /// <summary>
    /// A ushort PC can never equal -1, so the first boundary after a reset is always checked.
    /// Because the same PC is skipped, execution resumed after a Stop moves past the breakpoint,
    /// and an instruction that jumps to itself is checked only once until another PC is checked.
    /// </summary>
    private int lastPCCheckedForBreakpoints = -1;

    internal AccurateZXSpectrum(ZXSpectrumOptions options)
        : this(options, new ContendedZ80StepEmulator(), true)
    {
    }

    /// <summary>
    /// ROM occupies 0x0000-0x3FFF. The public constructor always passes loadRom as true.
    /// </summary>
    private AccurateZXSpectrum(ZXSpectrumOptions options, ContendedZ80StepEmulator z80, bool loadRom)
        : base(options, new AccurateZ80(z80), new Memory { RomArea = (0x0000, 0x3FFF) }, loadRom)
    {
        // This check must hold before Ula is built, because the Ula constructor casts
        // spectrum.Screen to AccurateScreen.
        if (options.Screen != ScreenType.Accurate)
        {
            throw new ArgumentException("Accurate emulation requires the accurate screen.", nameof(options));
        }

        Z80 = z80;
        z80.Registers.SP = 0xFFFE;
        // Ula is created last because its constructor reads z80.TStatesInCurrentFrame and
        // spectrum.Screen.
        Ula = new Ula(this, z80, Memory);
    }

    internal InputOutput IO { get; } = new InputOutput();

    public override EmulatorType Type => EmulatorType.Accurate;

    /// <summary>
    /// Ula.Step renders video on every tick, and no path skips it.
    /// </summary>
    protected override bool CanDisableOutput => false;

    internal ContendedZ80StepEmulator Z80 { get; }

    internal Ula Ula { get; }

    internal AccurateZXSpectrumExecutionController? ExecutionController { get; set; }

    /// <summary>
    /// The accurate Z80, its interrupts, the ULA counters and video, the T-state count and the
    /// breakpoint memory are all cleared before the base reset runs.
    /// </summary>
    public override void Reset()
    {
        Z80.Reset();
        ((AccurateZ80Interrupts)Cpu.Interrupts).Reset();
        Ula.Reset();
        Cpu.TStates = 0;
        lastPCCheckedForBreakpoints = -1;
        base.Reset();
    }

    internal void StartFrame()
    {
        Z80.StartFrame();
        Ula.Reset();
    }

    public override ExecutionResult ExecuteFrame() => Run(TStatesPerFrame);

    /// <summary>
    /// Runs exactly minimumTStates ticks unless a breakpoint stops it. With 0 it returns Completed
    /// without checking breakpoints.
    /// </summary>
    public override ExecutionResult Run(ulong minimumTStates)
    {
        for (ulong tState = 0; tState < minimumTStates; tState++)
        {
            // Checked before every tick. If a breakpoint pauses, the rest of the requested T-states
            // are not run.
            if (HandleBreakpoints())
            {
                return ExecutionResult.BreakpointStop;
            }

            PerformActionRequired(Ula.Step());
            Cpu.TStates++;
            // Tape and beeper are advanced in step with the CPU, one T-state per tick.
            TapePlayer.Update(1);
            Beeper.Update(1);
        }

        return ExecutionResult.Completed;
    }

    protected override bool TryGetBinarySerializedMachineStateSize(out int size)
    {
        // The size is fixed, because only the ULA's state is written.
        size = Ula.SerializedSize;
        return true;
    }

    protected override void BinarySerializeMachineState<TWriter>(ref TWriter writer)
    {
        Ula.Serialize(ref writer);
    }

    protected override void BinaryRestoreMachineState<TReader>(ref TReader reader)
    {
        Ula.Restore(ref reader);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void PerformActionRequired(ActionRequired actionRequired)
    {
        switch (actionRequired)
        {
            case ActionRequired.None:
                return;
            // An opcode fetch is served like a memory read, and the controller is then told which
            // byte was fetched.
            case ActionRequired.OpcodeRead:
                Z80.Data = Memory.ReadByte(Z80.Address);
                ExecutionController?.OnOpcodeRead(Z80.Address, Z80.Data);
                return;
            case ActionRequired.MemoryRead:
                Z80.Data = Memory.ReadByte(Z80.Address);
                return;
            case ActionRequired.MemoryWrite:
                Memory.WriteByte(Z80.Address, Z80.Data);
                return;
            case ActionRequired.IORead:
                // Only a cycle with both IORQ and RD asserted counts as Port. Every other pin
                // combination is reported as InterruptAcknowledge.
                Z80.Data = IORead(Z80.Address, (Z80.Pins & (Z80Pins.IORQ | Z80Pins.RD)) == (Z80Pins.IORQ | Z80Pins.RD) ? AccurateZXSpectrumIOReadKind.Port : AccurateZXSpectrumIOReadKind.InterruptAcknowledge);
                return;
            case ActionRequired.IOWrite:
                IOWrite(Z80.Address, Z80.Data);
                return;
            default:
                // Any ActionRequired value not listed above throws instead of being ignored.
                throw new NotSupportedException($"The {nameof(ActionRequired)} {actionRequired} is not supported.");
        }
    }

    private void IOWrite(ushort port, byte value)
    {
        // Devices in IO get the first chance at a write. The ULA sees the write only when no
        // device claims the port.
        if (!IO.TryWrite(port, value))
        {
            Ula.WritePort(port, value);
        }
    }

    private byte IORead(ushort port, AccurateZXSpectrumIOReadKind kind)
    {
        // When the controller supplies the value, the devices and the ULA are not read and OnRead
        // is not called.
        if (ExecutionController?.TryRead(port, kind, out byte value) == true)
        {
            return value;
        }

        // An unclaimed port falls through to the ULA, which uses the floating bus for ports it
        // does not handle. OnRead receives whichever value won.
        byte dataValue = IO.TryRead(port, out byte deviceValue) ? deviceValue : Ula.ReadPort(port);
        ExecutionController?.OnRead(port, kind, dataValue);
        return dataValue;
    }

    private bool HandleBreakpoints()
    {
        // Mid-instruction ticks never stop, so a pause always leaves the CPU between instructions.
        if (!IsAtInstructionBoundary())
        {
            return false;
        }

        ushort pc = Z80.Registers.PC;
        if (pc == lastPCCheckedForBreakpoints)
        {
            return false;
        }

        lastPCCheckedForBreakpoints = pc;
        AfterBreakpoint afterBreakpoint = Cpu.Breakpoints.Evaluate(pc);
        return afterBreakpoint switch
        {
            AfterBreakpoint.Execute => false,
            AfterBreakpoint.Stop => true,
            _ => throw new NotSupportedException($"The {nameof(AfterBreakpoint)} value {afterBreakpoint} is not supported."),
        };
    }

    private bool IsAtInstructionBoundary() => Z80.IsAtInstructionBoundary;
}
