using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Cpus.Z80;

/// <summary>
/// Holds the interrupt mode, the two enable flip-flops and one pending request, and saves and
/// restores them as four fields in a fixed order.
/// </summary>
public sealed class Interrupts : IBinaryRestorable, IBinarySerializable, IBinaryDeserializable<Interrupts>
{
    /// <summary>
    /// Four fields, one byte each: IM, IFF1, IFF2 and the queued flag. This must match Serialize.
    /// </summary>
    internal const int SerializedSize = 4;

    /// <remarks>
    /// <see href="https://www.worldofspectrum.org/faq/reference/z80reference.htm#ResetState" />
    /// </remarks>
    internal Interrupts() {}

    public InterruptMode IM { get; set; }

    public bool IFF1 { get; set; }

    public bool IFF2 { get; set; }

    public void ResetFlipFlops()
    {
        IFF1 = false;
        IFF2 = false;
    }

    public bool InterruptQueued { get; private set; }

    /// <summary>
    /// A request that arrives while IFF1 is clear is dropped, not held, and repeated requests
    /// collapse into one.
    /// </summary>
    public void TriggerInterrupt()
    {
        if (InterruptQueued)
        {
            return; // An interrupt is already queued.
        }

        if (!IFF1)
        {
            return; // An interrupt is disabled.
        }

        InterruptQueued = true;
    }

    internal bool PerformInterruptIfRequired(Z80Emulator cpu, OpcodeDefinition currentInstruction)
    {
        if (!InterruptQueued)
        {
            return false;
        }

        // The check is by opcode name, so an interrupt queued during EI is taken only after the
        // next instruction. A halted CPU has run no EI: the instruction passed in is the one after HALT.
        if (currentInstruction.Name == "EI" && !cpu.IsHalted)
        {
            return false; // After an EI instruction interrupts are disabled for one more instruction.
        }

        // Interrupts are queued, which means they're enabled and no instruction has run since they were queued.

        InterruptQueued = false;
        // An interrupt always wakes a halted CPU.
        cpu.IsHalted = false;
        // Both flip-flops are cleared so that the handler cannot be interrupted again until it
        // re-enables interrupts.
        ResetFlipFlops();
        // The PC is pushed before it is overwritten, so the handler's return resumes at the
        // interrupted instruction.
        cpu.Push(cpu.Registers.PC); // Save the current PC to the stack.
        // The acknowledge is an M1 cycle, so it refreshes R.
        cpu.Registers.ApplyM1CyclesToR(1);

        if (IM == InterruptMode.IM2)
        {
            // The vector table entry is read from I*256 + 0xFF; for example I=0x3B gives 0x3BFF.
            ushort interruptAddress = (ushort)((cpu.Registers.I << 8) | 0xff);
            cpu.Registers.PC = cpu.Memory.ReadWord(interruptAddress);
            cpu.TStates += 19;
        }
        else
        {
            // Every mode other than IM2 jumps to 0x0038 here, including IM0.
            // The restart takes 11 T-states plus 2 wait states of the acknowledge cycle.
            cpu.Registers.PC = 0x0038;
            cpu.TStates += 13;
        }

        return true;
    }

    internal void Serialize<TWriter>(scoped ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        // The field order must match Restore and SerializedSize.
        writer.Write(IM);
        writer.Write(IFF1);
        writer.Write(IFF2);
        writer.Write(InterruptQueued);
    }

    internal void Restore<TReader>(scoped ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        IM = reader.ReadEnum<InterruptMode>();
        IFF1 = reader.ReadBool();
        IFF2 = reader.ReadBool();
        InterruptQueued = reader.ReadBool();
    }

    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        size = SerializedSize;
        return true;
    }

    void IBinarySerializable.BinarySerialize<TWriter>(scoped ref TWriter writer)
    {
        Serialize(ref writer);
    }

    void IBinaryRestorable.BinaryRestore<TReader>(scoped ref TReader reader)
    {
        Restore(ref reader);
    }

    static Interrupts IBinaryDeserializable<Interrupts>.BinaryDeserialize<TReader>(scoped ref TReader reader)
    {
        var interrupts = new Interrupts();
        interrupts.Restore(ref reader);
        return interrupts;
    }
}
