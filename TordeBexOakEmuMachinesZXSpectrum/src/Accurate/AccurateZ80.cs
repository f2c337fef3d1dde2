/*
 * Adapts a contended step emulator to the machine's Z80 abstraction by wrapping its registers and
 * interrupts and keeping its own T-state counter. Serialization writes that counter and then hands
 * the rest of the state to the emulator. Restore reads the same fields in the same order. Debug
 * output is not available on this back-end.
 */
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

internal sealed class AccurateZ80 : Z80
{
    private ContendedZ80StepEmulator emulator;

    internal AccurateZ80(ContendedZ80StepEmulator emulator)
        : base(new OakCpuZ80Registers(emulator.Registers), new AccurateZ80Interrupts(emulator), new Breakpoints())
    {
        this.emulator = emulator;
    }

    public override EmulatorType Type => EmulatorType.Accurate;

    /// <summary>
    /// Held here rather than read from the emulator, so it is saved and restored alongside the
    /// emulator's own state.
    /// </summary>
    public override ulong TStates { get; set; }

    public override TextWriter? DebugOutput
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    /// <summary>
    /// Reports a fixed 64 bytes whatever the emulator's current state.
    /// </summary>
    protected override bool TryGetBinarySerializedSize(out int size)
    {
        size = 64;
        return true;
    }

    protected override void BinarySerialize<TWriter>(ref TWriter writer)
    {
        // The counter goes first, and BinaryRestore reads it first. Both methods must keep the
        // same order.
        writer.Write(TStates);
        emulator.Serialize(ref writer);
    }

    protected override void BinaryRestore<TReader>(ref TReader reader)
    {
        TStates = reader.ReadUInt64();
        emulator.Restore(ref reader);
    }
}
