/*
 * Runs a Z80 on top of the generic CpuEmulator base, supplying the register file, flags,
 * interrupts and I/O, and hooking the steps around each instruction. BeforeExecute runs ahead of
 * each opcode: it may service an interrupt, advances R, clears the flags-modified marker and,
 * while halted, adds the cost of a NOP in place of the opcode. AfterExecute then derives Q from
 * whether flags changed. Each opcode the reader creates has its register slots cached, so
 * execution can use the index-based register accessors. Snapshots hold registers, interrupts,
 * memory, cycle count and halt state, and are read back in that order.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Disassembly;
using TordeBex.OakAsm.Z80;
using TordeBex.OakEmu.Cpus.Z80.Instructions;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Cpus.Z80;

public sealed class Z80Emulator : CpuEmulator<Z80Emulator>, IBinaryRestorable, IBinaryDeserializable<Z80Emulator>
{
    public Z80Emulator()
        : base(Z80Assembly.OpcodeDefinitions, [typeof(Z80Instruction).Assembly])
    {
        // The hook runs for each opcode the reader creates. Registers already exists at this point
        // because property initializers run before the constructor body, so Flags can wrap it.
        OpcodeReader.OnOpcodeCreated = CacheRegisterProperties;
        Flags = new Flags(Registers);
        Interrupts = new Interrupts();
    }

    public Registers Registers { get; } = new();
    
    public InputOutput IO { get; } = new();

    protected override ushort ProgramCounter
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Registers.PC;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Registers.PC = value;
    }

    public Flags Flags { get; }
    public Interrupts Interrupts { get; }

    /// <inheritdoc />
    public override void Reset()
    {
        base.Reset();
        Registers.Reset();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Push(ushort value)
    {
        // SP drops by two before the write, so the word lands at the new stack top; SP wraps as a
        // ushort, so 0x0000 becomes 0xFFFE.
        Registers.SP -= 2;
        Memory.WriteWord(Registers.SP, value);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ushort Pop()
    {
        ushort value = Memory.ReadWord(Registers.SP);
        Registers.SP += 2;
        return value;
    }

    public void Return(Opcode opcode)
    {
        OpcodeDefinition definition = opcode.UnsafeGetDefinition();
        ushort value = Pop();
        Registers.PC = value;
        // Adds TStates2 when the definition has one, otherwise TStates1.
        TStates += definition.TStates2 ?? definition.TStates1;
        // WZ receives the same popped address as PC.
        Registers.WZ = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override bool BeforeExecute(OpcodeDefinition definition)
    {
        // A serviced interrupt makes its own refresh update and skips the halt handling for this step.
        if (Interrupts.PerformInterruptIfRequired(this, definition))
        {
            return false; // Return false as instruction in progress has not been performed yet.
        }

        // R advances by the opcode's prefix length, and only on the path where no interrupt was
        // serviced.
        Registers.ApplyM1CyclesToR(definition.PrefixLength);

        // Cleared here so that AfterExecute can tell whether this instruction set any flags.
        Flags.Modified = false;

        if (IsHalted)
        {
            // HALTed instructions constantly execute NOP, it doesn't matter what we choose as execute again will
            // be called after 4 cycles as we fake a NOP.
            TStates += 4;
            return false;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void AfterExecute()
    {
        // Q holds F only when the instruction just run modified flags, and 0 otherwise.
        Registers.Q = Flags.Modified ? Registers.F : (byte)0;
    }

    private static void CacheRegisterProperties(Opcode opcode)
    {
        foreach (Register register in opcode.Descendents.OfType<Register>())
        {
            register.Index = Registers.GetIndex(register.Name);
            // Two-letter names such as BC or IX count as pairs, while AF', IXH and single letters
            // do not. An unknown name throws from GetIndex while the opcode is being created.
            register.IsPair = register.Name.Length == 2;
        }
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{Registers} {Flags}";
    }

    protected override void WriteDebugOutput(TextWriter debug, Opcode opcode, ref int written)
    {
        base.WriteDebugOutput(debug, opcode, ref written);
        // Pads the disassembly text to column 25 so the register dump lines up.
        for (int i = written; i < 25; i++)
        {
            debug.Write(' ');
        }

        Registers.AppendTo(debug);
        debug.Write(' ');
        Flags.AppendTo(debug);
        written = 120; // Cut corners and say we've written a lot so don't worry about padding.
    }

    /// <summary>
    /// Field order is registers, interrupts, memory, TStates and IsHalted; Restore and
    /// TryGetSerializedSize depend on this same order.
    /// </summary>
    internal void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        Registers.Serialize(ref writer);
        Interrupts.Serialize(ref writer);
        Memory.Serialize(ref writer);
        writer.Write(TStates);
        writer.Write(IsHalted);
    }
    
    internal void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        Registers.Restore(ref reader);
        Interrupts.Restore(ref reader);
        Memory.Restore(ref reader);
        TStates = reader.ReadUInt64();
        IsHalted = reader.ReadBool();
    }

    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        // If the memory size is unknown, the whole snapshot size is reported as unknown.
        if (!((IBinarySerializable)Memory).TryGetSerializedSize(out int memorySize))
        {
            size = 0;
            return false;
        }

        // Made up of the 29 register bytes, the interrupt bytes, the memory bytes, 8 bytes for
        // TStates and 1 byte for IsHalted.
        size = Registers.SerializedSize + Interrupts.SerializedSize + memorySize + sizeof(ulong) + sizeof(bool);
        return true;
    }

    void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

    void IBinaryRestorable.BinaryRestore<TReader>(ref TReader reader) => Restore(ref reader);

    static Z80Emulator IBinaryDeserializable<Z80Emulator>.BinaryDeserialize<TReader>(ref TReader reader)
    {
        // Builds a fresh emulator with its hooks and components in place, then overwrites its
        // state from the reader.
        var emulator = new Z80Emulator();
        emulator.Restore(ref reader);
        return emulator;
    }
}
