/*
 * Adapts a Z80Emulator to the machine's Z80 abstraction. Registers and interrupts are wrapped in
 * forwarding views, and the emulator's own breakpoints object is shared. TStates and DebugOutput
 * pass straight through, and serialization is delegated to the emulator through its serialization
 * interfaces.
 */
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Basic;

internal sealed class BasicZ80 : Z80
{
    private readonly Z80Emulator z80;

    public BasicZ80(Z80Emulator z80)
        : base(new BasicZ80Registers(z80), new BasicZ80Interrupts(z80), z80.Breakpoints)
    {
        this.z80 = z80;
    }

    public override EmulatorType Type => EmulatorType.Basic;

    public override ulong TStates
    {
        get => z80.TStates;
        set => z80.TStates = value;
    }

    public override TextWriter? DebugOutput
    {
        get => z80.DebugOutput;
        set => z80.DebugOutput = value;
    }

    /// <summary>
    /// The size, written bytes and restored bytes all come from the emulator, so they stay in step
    /// with its format.
    /// </summary>
    protected override bool TryGetBinarySerializedSize(out int size) => ((IBinarySerializable)z80).TryGetSerializedSize(out size);

    protected override void BinarySerialize<TWriter>(ref TWriter writer) => BinarySerializer.Serialize((IBinarySerializable)z80, ref writer);

    protected override void BinaryRestore<TReader>(ref TReader reader) => BinarySerializer.Restore((IBinaryRestorable)z80, ref reader);
}
