/*
 * Base for CPU back-ends. It exposes registers, interrupts, breakpoints and a flag view over F.
 * Serialization writes the back-end type before the subclass data. Restore checks that type
 * against its own before delegating, so state saved by one back-end is rejected by another.
 */
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

public abstract class Z80 : IBinaryRestorable, IBinarySerializable
{
    private protected Z80(Z80Registers registers, Z80Interrupts interrupts, Breakpoints breakpoints)
    {
        Registers = registers;
        Interrupts = interrupts;
        Breakpoints = breakpoints;
        // Flags read and write through Registers.F, so they see the same live value.
        Flags = new Z80Flags(Registers);
    }

    public abstract EmulatorType Type { get; }

    public Z80Registers Registers { get; }

    public Z80Interrupts Interrupts { get; }

    public Breakpoints Breakpoints { get; }

    public Z80Flags Flags { get; }

    public abstract ulong TStates { get; set; }

    public abstract TextWriter? DebugOutput { get; set; }

    protected virtual bool TryGetBinarySerializedSize(out int size)
    {
        // By default a subclass adds nothing, leaving only the type tag.
        size = 0;
        return true;
    }

    internal void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        writer.Write(Type);
        BinarySerialize(ref writer);
    }

    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        if (!TryGetBinarySerializedSize(out size))
        {
            return false;
        }

        // One extra byte is counted for the type tag that Serialize writes first.
        size += 1;
        return true;
    }

    void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

    protected abstract void BinarySerialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct;

    internal void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        var type = reader.ReadEnum<EmulatorType>();
        // A mismatch throws before any subclass data is read.
        if (type != Type)
        {
            throw new InvalidOperationException($"Cannot restore {type} data to a {Type} instance.");
        }

        BinaryRestore(ref reader);
    }

    void IBinaryRestorable.BinaryRestore<TReader>(ref TReader reader) => Restore(ref reader);

    protected abstract void BinaryRestore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct;
}
