/*
 * Holds the machine type, emulator, screen choice and sound flag, which can be set only at
 * initialization; the emulator defaults to Fast and the screen to Accurate. Serialize writes the
 * four values in order and Restore reads them back into the fields directly. Writing the fields
 * directly sidesteps the init-only setters, so an existing instance can be restored in place.
 * BinaryDeserialize restores into a fresh default instance.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum;

public sealed class ZXSpectrumOptions : IBinaryRestorable, IBinaryDeserializable<ZXSpectrumOptions>
{
    /// <summary>
    /// This fixed size must stay in step with the four values Serialize writes.
    /// </summary>
    internal const int SerializedSize = 4;

    private ZXSpectrumType type;
    private EmulatorType emulator = EmulatorType.Fast;
    private ScreenType screen = ScreenType.Accurate;
    private bool enableSound;

    public ZXSpectrumType Type
    {
        get => type;
        init => type = value;
    }

    public EmulatorType Emulator
    {
        get => emulator;
        init => emulator = value;
    }

    public ScreenType Screen
    {
        get => screen;
        init => screen = value;
    }

    public bool EnableSound
    {
        get => enableSound;
        init => enableSound = value;
    }

    internal void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        writer.Write(Type);
        writer.Write(Emulator);
        writer.Write(Screen);
        writer.Write(EnableSound);
    }

    /// <summary>
    /// Values are read in the order Serialize writes them.
    /// </summary>
    internal void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        type = reader.ReadEnum<ZXSpectrumType>();
        emulator = reader.ReadEnum<EmulatorType>();
        screen = reader.ReadEnum<ScreenType>();
        enableSound = reader.ReadBool();
    }

    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        size = SerializedSize;
        return true;
    }

    void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

    void IBinaryRestorable.BinaryRestore<TReader>(ref TReader reader) => Restore(ref reader);

    static ZXSpectrumOptions IBinaryDeserializable<ZXSpectrumOptions>.BinaryDeserialize<TReader>(ref TReader reader)
    {
        var options = new ZXSpectrumOptions();
        options.Restore(ref reader);
        return options;
    }
}
