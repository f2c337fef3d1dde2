using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using TordeBex.BinaryPrimitives;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Cpus.Z80;

/// <summary>
/// Alternate register set. It reuses the main Indices, so the byte order within each pair matches
/// the main set.
/// </summary>
public sealed class ShadowRegisters : IByteSpanConvertible, IBinaryRestorable, IBinaryDeserializable<ShadowRegisters>
{
    internal ShadowRegisters()
    {
    }

    /// <summary>
    /// Must equal the length of the values array, since Serialize writes the whole array.
    /// </summary>
    internal const int SerializedSize = 8;

    /// <summary>
    /// Only indices 0 to 7 fit. The main Indices above L, such as IX or PC, would throw here.
    /// </summary>
    private readonly byte[] values = new byte[8]; // A', F', B', C', D', E', H', L'.

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Span<byte> AsSpan()
    {
        return values;
    }
    
    public void Reset()
    {
        Array.Fill(values, (byte)0);
    }

    /// <summary>
    /// This uses normal array indexing, so an out-of-range index throws instead of reading outside
    /// the array.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private byte GetRegister(int index)
    {
        return values[index];
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void SetRegister(int index, byte value)
    {
        values[index] = value;
    }

    /// <summary>
    /// The low byte is at index and the high byte at index + 1, the same layout as the main set.
    /// For example, F' = 0x44 and A' = 0x10 give AF' = 0x1044.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private ushort GetRegisterPair(int index)
    {
        return System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(values.AsSpan(index, 2));
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void SetRegisterPair(int index, ushort value)
    {
        System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(values.AsSpan(index, 2), value);
    }

    /// <summary>
    /// Gets or sets the A register; i.e. accumulator.
    /// </summary>
    public byte A
    {
        get => GetRegister(Registers.Indices.A);
        set => SetRegister(Registers.Indices.A, value);
    }

    /// <summary>
    /// Gets or sets the F register; i.e. flags.
    /// </summary>
    public byte F
    {
        get => GetRegister(Registers.Indices.F);
        set => SetRegister(Registers.Indices.F, value);
    }

    /// <summary>
    /// Gets or sets the register pair AF; i.e. accumulator and flags.
    /// </summary>
    public ushort AF
    {
        get => GetRegisterPair(Registers.Indices.AF);
        set => SetRegisterPair(Registers.Indices.AF, value);
    }
    
    /// <summary>
    /// Gets or sets the B register.
    /// </summary>
    public byte B
    {
        get => GetRegister(Registers.Indices.B);
        set => SetRegister(Registers.Indices.B, value);
    }

    /// <summary>
    /// Gets or sets the C register.
    /// </summary>
    public byte C
    {
        get => GetRegister(Registers.Indices.C);
        set => SetRegister(Registers.Indices.C, value);
    }

    /// <summary>
    /// Gets or sets the register pair BC.
    /// </summary>
    public ushort BC
    {
        get => GetRegisterPair(Registers.Indices.BC);
        set => SetRegisterPair(Registers.Indices.BC, value);
    }
    
    /// <summary>
    /// Gets or sets the D register.
    /// </summary>

    public byte D
    {
        get => GetRegister(Registers.Indices.D);
        set => SetRegister(Registers.Indices.D, value);
    }

    /// <summary>
    /// Gets or sets the E register.
    /// </summary>
    public byte E
    {
        get => GetRegister(Registers.Indices.E);
        set => SetRegister(Registers.Indices.E, value);
    }

    /// <summary>
    /// Gets or sets the register pair DE.
    /// </summary>
    public ushort DE
    {
        get => GetRegisterPair(Registers.Indices.DE);
        set => SetRegisterPair(Registers.Indices.DE, value);
    }

    /// <summary>
    /// Gets or sets the H register.
    /// </summary>
    public byte H
    {
        get => GetRegister(Registers.Indices.H);
        set => SetRegister(Registers.Indices.H, value);
    }

    /// <summary>
    /// Gets or sets the L register.
    /// </summary>
    public byte L
    {
        get => GetRegister(Registers.Indices.L);
        set => SetRegister(Registers.Indices.L, value);
    }

    /// <summary>
    /// Gets or sets the register pair HL.
    /// </summary>
    public ushort HL
    {
        get => GetRegisterPair(Registers.Indices.HL);
        set => SetRegisterPair(Registers.Indices.HL, value);
    }
    
    /// <inheritdoc />
    public override string ToString()
    {
        // The buffer is sized to the longest possible output: four 4-digit hex fields with their
        // labels.
        var sb = new StringBuilder("AF': FFFF BC': FFFF DE': FFFF HL': FFFF".Length); // Worst-case size.
        using var writer = new StringWriter(sb);
        AppendTo(writer);
        return sb.ToString();
    }

    internal void AppendTo(TextWriter writer)
    {
        writer.Write("AF': ");
        writer.Write($"{AF:X4}");
        writer.Write(" BC': ");
        writer.Write($"{BC:X4}");
        writer.Write(" DE': ");
        writer.Write($"{DE:X4}");
        writer.Write(" HL': ");
        writer.Write($"{HL:X4}");
    }

    /// <summary>
    /// Writes exactly SerializedSize bytes. Registers.Serialize relies on this immediately after
    /// the main bytes.
    /// </summary>
    internal void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        writer.Write(values);
    }
    
    internal void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        reader.Read(values);
    }

    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        size = SerializedSize;
        return true;
    }

    void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

    void IBinaryRestorable.BinaryRestore<TReader>(ref TReader reader) => Restore(ref reader);

    static ShadowRegisters IBinaryDeserializable<ShadowRegisters>.BinaryDeserialize<TReader>(ref TReader reader)
    {
        var registers = new ShadowRegisters();
        registers.Restore(ref reader);
        return registers;
    }

}
