/*
 * Holds the Z80 main register file as 21 bytes in one array, plus a separate ShadowRegisters
 * object that it owns for the eight shadow bytes. Each 8-bit register is a fixed slot given by
 * Indices, and each 16-bit pair reads or writes two adjacent slots in little-endian order, so a
 * pair and its halves share the same bytes. Public accessors take a register name and resolve it
 * to a slot through GetIndex, while the internal overloads take a Register whose Index was cached
 * earlier. Serialization writes the main array and then the shadow array, and restore must read
 * them back in that same order.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakEmu.Serialization;
using Unsafe = System.Runtime.CompilerServices.Unsafe;

namespace TordeBex.OakEmu.Cpus.Z80;

public sealed class Registers
    : IByteSpanConvertible, IBinaryRestorable, IBinaryDeserializable<Registers>
{
    /// <summary>
    /// Every instance built this way gets its own fresh shadow set; BinaryDeserialize also goes
    /// through this path before restoring.
    /// </summary>
    internal Registers() : this(new ShadowRegisters())
    {
    }

    /// <summary>
    /// The shadow object is fixed for the instance's lifetime; Reset and Restore change its bytes
    /// but never replace it.
    /// </summary>
    private Registers(ShadowRegisters shadow)
    {
        Shadow = shadow;
    }

    /// <summary>
    /// The 21 main bytes plus the 8 shadow bytes that Serialize writes; it must change if either
    /// array's length changes.
    /// </summary>
    internal const int SerializedSize = 29;

    /// <summary>
    /// Slot layout comes from Indices, with each pair's low byte at the lower index, so F at 0 and
    /// A at 1 together form AF.
    /// </summary>
    private readonly byte[] values = new byte[21]; // 18 registers + 2 temporaries + 1 Q.

    public ShadowRegisters Shadow { get; }

    /// <summary>
    /// The span is a live view of the array, so writing through it changes the registers directly
    /// in the layout given by Indices.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Span<byte> AsSpan()
    {
        return values;
    }
    
    public void Reset()
    {
        // Zeroes all 21 slots, including WZ and Q, before clearing the shadow set.
        Array.Fill(values, (byte)0);
        Shadow.Reset();
    }

    /// <summary>
    /// Throws ArgumentException for an unknown name, and for AF', whose index is outside the main array.
    /// </summary>
    public byte GetRegister(string register)
    {
        return GetRegister(GetMainIndex(register));
    }

    /// <summary>
    /// GetIndex already throws for unknown names, and this also rejects the negative ShadowAF
    /// index, so the string overloads reach only main-array slots. WZ and Q have no name in
    /// GetIndex and cannot be reached by name.
    /// </summary>
    private static int GetMainIndex(string register)
    {
        var index = GetIndex(register);
        return index >= 0 ? index : throw new ArgumentException("Value is not a valid register.", nameof(register));
    }

    /// <summary>
    /// Relies on Register.Index having been cached beforehand, as Z80Emulator does when each opcode
    /// is created.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal byte GetRegister(Register register)
    {
        return GetRegister(register.Index);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private byte GetRegister(int index)
    {
        // No bounds check is made, so the index must lie in 0..20; the public paths reach this
        // only with Indices values.
        return Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(values), index);
    }

    public void SetRegister(string register, byte value)
    {
        SetRegister(GetMainIndex(register), value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetRegister(Register register, byte value)
    {
        SetRegister(register.Index, value);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void SetRegister(int index, byte value)
    {
        Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(values), index) = value;
    }

    public ushort GetRegisterPair(string register)
    {
        return GetRegisterPair(GetMainIndex(register));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ushort GetRegisterPair(Register register)
    {
        return GetRegisterPair(register.Index);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private ushort GetRegisterPair(int index)
    {
        // Both branches give the same little-endian result, with the byte at index as the low half
        // and the byte at index+1 as the high half. For example, F=0x34 at slot 0 and A=0x12 at
        // slot 1 give AF=0x1234. The direct unaligned read is used only on little-endian hosts,
        // where memory order already matches. The index must be in 0..19.
        return BitConverter.IsLittleEndian 
            ? Unsafe.ReadUnaligned<ushort>(ref Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(values), index))
            : System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(values.AsSpan(index, 2));
    }

    public void SetRegisterPair(string register, ushort value)
    {
        SetRegisterPair(GetMainIndex(register), value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetRegisterPair(Register register, ushort value)
    {
        SetRegisterPair(register.Index, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void SetRegisterPair(int index, ushort value)
    {
        // Keeps the same layout as the read. Writing HL=0xABCD stores 0xCD in L at slot 6 and 0xAB
        // in H at slot 7, on either host byte order.
        if (BitConverter.IsLittleEndian)
        {
            Unsafe.WriteUnaligned(ref Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(values), index), value);
        }
        else
        {
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(values.AsSpan(index, 2), value);
        }
    }

    /// <summary>
    /// Gets or sets the A register; i.e. accumulator.
    /// </summary>
    public byte A
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.A);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.A, value);
    }

    /// <summary>
    /// Gets or sets the F register; i.e. flags.
    /// </summary>
    public byte F
    {
        // Reads slot 0 directly, which is Indices.F, so no offset needs to be added.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => MemoryMarshal.GetArrayDataReference(values);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => MemoryMarshal.GetArrayDataReference(values) = value;
    }

    /// <summary>
    /// Gets or sets the register pair AF; i.e. accumulator and flags.
    /// </summary>
    public ushort AF
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.AF);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.AF, value);
    }

    /// <summary>
    /// Gets or sets the B register.
    /// </summary>
    public byte B
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.B);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.B, value);
    }

    /// <summary>
    /// Gets or sets the C register.
    /// </summary>
    public byte C
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.C);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.C, value);
    }

    /// <summary>
    /// Gets or sets the register pair BC.
    /// </summary>
    public ushort BC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.BC);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.BC, value);
    }
    
    /// <summary>
    /// Gets or sets the D register.
    /// </summary>

    public byte D
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.D);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.D, value);
    }

    /// <summary>
    /// Gets or sets the E register.
    /// </summary>

    public byte E
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.E);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.E, value);
    }

    /// <summary>
    /// Gets or sets the register pair DE.
    /// </summary>
    public ushort DE
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.DE);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.DE, value);
    }
    
    /// <summary>
    /// Gets or sets the H register.
    /// </summary>
    public byte H
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.H);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.H, value);
    }

    /// <summary>
    /// Gets or sets the L register.
    /// </summary>
    public byte L
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.L);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.L, value);
    }

    /// <summary>
    /// Gets or sets the register pair HL.
    /// </summary>
    public ushort HL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.HL);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.HL, value);
    }
    
    /// <summary>
    /// Gets or sets the IXH register.
    /// </summary>
    public byte IXH
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.IXH);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.IXH, value);
    }

    /// <summary>
    /// Gets or sets the IXL register.
    /// </summary>
    public byte IXL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.IXL);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.IXL, value);
    }

    /// <summary>
    /// Gets or sets the register pair IX.
    /// </summary>
    public ushort IX
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.IX);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.IX, value);
    }
    
    /// <summary>
    /// Gets or sets the IYH register.
    /// </summary>
    public byte IYH
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.IYH);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.IYH, value);
    }

    /// <summary>
    /// Gets or sets the IYL register.
    /// </summary>
    public byte IYL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.IYL);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.IYL, value);
    }

    /// <summary>
    /// Gets or sets the register pair IY.
    /// </summary>
    public ushort IY
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.IY);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.IY, value);
    }

    /// <summary>
    /// Gets or sets the I register; i.e. interrupts.
    /// </summary>
    public byte I
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.I);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.I, value);
    }
    
    /// <summary>
    /// Gets or sets the R register; i.e. refresh.
    /// </summary>
    public byte R
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.R);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.R, value);
    }

    /// <summary>
    /// Gets or sets the register PC; i.e. program counter.
    /// </summary>
    public ushort PC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.PC);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.PC, value);
    }

    /// <summary>
    /// Gets or sets the stack pointer SP.
    /// </summary>
    public ushort SP
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.SP);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.SP, value);
    }
    
    /// <summary>
    /// Gets or sets the hidden internal register used for temporary values when executing instructions; known as MEMPTR in the NMOS docs.
    /// </summary>
    public ushort WZ
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegisterPair(Indices.WZ);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegisterPair(Indices.WZ, value);
    }

    /// <summary>
    /// Z80Emulator.AfterExecute sets this after each instruction: it copies F when flags were
    /// modified and writes 0 otherwise.
    /// </summary>
    public byte Q
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetRegister(Indices.Q);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetRegister(Indices.Q, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ApplyM1CyclesToR(int cycles)
    {
        // Only the low seven bits of R count; bit 7 keeps its value and the count wraps modulo
        // 128.
        ref byte register = ref Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(values), Indices.R);
        var value = (int) register;
        var bit7 = value & 0x80;
        // Example: R=0xFE and cycles=3 give 0x101, which masks to 0x01; putting bit 7 back gives
        // 0x81.
        value += cycles;
        value &= 0x7f;
        register = (byte) (value | bit7);
    }

    /// <summary>
    /// Matches exact, case-sensitive names to slots. AF' maps to the negative ShadowAF marker
    /// rather than to a slot, and any other unlisted name throws. Z80Emulator uses this to cache
    /// Register.Index for each opcode's registers.
    /// </summary>
    internal static int GetIndex(string register)
    {
        return register switch
        {
            "A" => Indices.A,
            "F" => Indices.F,
            "AF" => Indices.AF,
            "B" => Indices.B,
            "C" => Indices.C,
            "BC" => Indices.BC,
            "D" => Indices.D,
            "E" => Indices.E,
            "DE" => Indices.DE,
            "H" => Indices.H,
            "L" => Indices.L,
            "HL" => Indices.HL,
            "IXH" => Indices.IXH,
            "IXL" => Indices.IXL,
            "IX" => Indices.IX,
            "IYH" => Indices.IYH,
            "IYL" => Indices.IYL,
            "IY" => Indices.IY,
            "I" => Indices.I,
            "R" => Indices.R,
            "PC" => Indices.PC,
            "SP" => Indices.SP,
            "AF'" => Indices.ShadowAF,
            _ => throw new ArgumentException("Value is not a valid register.", nameof(register)),
        };
    }

    /// <summary>
    /// Byte offsets into values. Each pair constant equals its low byte's offset, so the pair spans
    /// that offset and the next; for example, BC equals C at 2 and also covers B at 3.
    /// </summary>
    internal static class Indices
    {
        internal const int A = 1;
        internal const int F = 0;
        internal const int AF = F;
        internal const int B = 3;
        internal const int C = 2;
        internal const int BC = C;
        internal const int D = 5;
        internal const int E = 4;
        internal const int DE = E;
        internal const int H = 7;
        internal const int L = 6;
        internal const int HL = L;
        internal const int IXH = 9;
        internal const int IXL = 8;
        internal const int IX = IXL;
        internal const int IYH = 11;
        internal const int IYL = 10;
        internal const int IY = IYL;
        internal const int I = 13;
        internal const int R = 12;
        /// <summary>
        /// PC, SP and WZ exist only as pairs, at 14, 16 and 18, each taking two bytes; Q at 20 is
        /// the last of the 21 slots.
        /// </summary>
        internal const int PC = 14;
        internal const int SP = 16;
        internal const int WZ = 18;
        internal const int Q = 20;
        /// <summary>
        /// Not a slot in values; it only marks AF' so that GetMainIndex can reject it.
        /// </summary>
        internal const int ShadowAF = -1;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // AppendTo always writes 86 characters, so this initial capacity of 92 holds the text
        // without growing.
        var sb = new StringBuilder(92);
        using var writer = new StringWriter(sb);
        AppendTo(writer);
        return sb.ToString();
    }

    internal void AppendTo(TextWriter writer)
    {
        // Pairs print as four hex digits and single bytes as two. Shadow registers are not part of
        // this text.
        writer.Write("PC ");
        writer.Write($"{PC:X4}");
        writer.Write(" SP ");
        writer.Write($"{SP:X4}");
        writer.Write(" AF ");
        writer.Write($"{AF:X4}");
        writer.Write(" BC ");
        writer.Write($"{BC:X4}");
        writer.Write(" DE ");
        writer.Write($"{DE:X4}");
        writer.Write(" HL ");
        writer.Write($"{HL:X4}");
        writer.Write(" IX ");
        writer.Write($"{IX:X4}");
        writer.Write(" IY ");
        writer.Write($"{IY:X4}");
        writer.Write(" I ");
        writer.Write($"{I:X2}");
        writer.Write(" R ");
        writer.Write($"{R:X2}");
        writer.Write(" WZ ");
        writer.Write($"{WZ:X4}");
        writer.Write(" Q ");
        writer.Write($"{Q:X2}");
    }

    internal void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        // The 21 main bytes go first, then the 8 shadow bytes, for 29 in total to match
        // SerializedSize; Restore must read them in this same order.
        writer.Write(values);
        Shadow.Serialize(ref writer);
    }
    
    internal void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        // Reads into the existing arrays, so the Shadow object stays the same and spans taken
        // earlier from AsSpan still refer to this array.
        reader.Read(values);
        Shadow.Restore(ref reader);
    }

    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        // The size is fixed, so it is known before anything is written.
        size = SerializedSize;
        return true;
    }

    void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

    void IBinaryRestorable.BinaryRestore<TReader>(ref TReader reader) => Restore(ref reader);

    static Registers IBinaryDeserializable<Registers>.BinaryDeserialize<TReader>(ref TReader reader)
    {
        // Builds a fresh instance with its own shadow set, then fills both arrays from the reader.
        var registers = new Registers();
        registers.Restore(ref reader);
        return registers;
    }
}
