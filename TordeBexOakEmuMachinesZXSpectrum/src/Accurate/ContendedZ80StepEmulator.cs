using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

/// <summary>
/// The step core with 48K memory and IO contention. Each Step is one T-state: the core's step runs,
/// Contention gives the delay for the pins and address that step left, and the step's bus action is
/// held back for that many further T-states, in which the core does not advance.
/// </summary>
internal sealed class ContendedZ80StepEmulator
{
    /// <summary>
    /// The core's 43 bytes, Contention's 5, then the pending delay and the held action as 4 bytes each.
    /// </summary>
    internal const int SerializedSize = Z80StepEmulator.SerializedSize + Contention.SerializedSize + 8;

    private readonly Z80StepEmulator emulator = new();
    private readonly Contention contention = new();
    private ActionRequired pendingAction;

    public Z80StepRegisters Registers => emulator.Registers;

    public Z80StepInterrupts Interrupts => emulator.Interrupts;

    public ushort Address => emulator.Address;

    public byte Data
    {
        get => emulator.Data;
        set => emulator.Data = value;
    }

    public Z80Pins Pins => emulator.Pins;

    /// <summary>
    /// True when the next Step begins a fetch, a halted cycle or an interrupt entry; never while
    /// wait states are still pending.
    /// </summary>
    public bool IsAtInstructionBoundary => PendingDelay == 0 && emulator.IsAtInstructionBoundary;

    public int TStatesInCurrentFrame => contention.TStatesInCurrentFrame;

    /// <summary>
    /// Wait states still to run before the core steps again.
    /// </summary>
    public int PendingDelay { get; private set; }

    /// <summary>
    /// A bus action is held until the pending wait states have run.
    /// </summary>
    public bool HasPendingAction => pendingAction != ActionRequired.None;

    public ActionRequired Step()
    {
        if (PendingDelay != 0)
        {
            contention.Elapse();
            PendingDelay--;
            if (PendingDelay != 0)
            {
                return ActionRequired.None;
            }

            // The last wait state carries the held action.
            ActionRequired heldAction = pendingAction;
            pendingAction = ActionRequired.None;
            return heldAction;
        }

        ActionRequired actionRequired = emulator.Step();
        // The delay is looked up at the T-state this step ran in, before it elapses.
        int delay = contention.CalculateDelay(emulator.Pins, emulator.Address);
        contention.Elapse();
        if (delay == 0)
        {
            return actionRequired;
        }

        PendingDelay = delay;
        pendingAction = actionRequired;
        return ActionRequired.None;
    }

    internal void StartFrame() => contention.StartFrame();

    public void Reset()
    {
        emulator.Reset();
        contention.StartFrame();
        PendingDelay = 0;
        pendingAction = ActionRequired.None;
    }

    internal void Serialize<TWriter>(ref TWriter writer)
        where TWriter : IBinaryWriter, allows ref struct
    {
        var state = new byte[Z80StepEmulator.SerializedSize];
        emulator.Serialize(state);
        writer.Write(state);
        contention.Serialize(ref writer);
        writer.Write((uint)PendingDelay);
        writer.Write((uint)pendingAction);
    }

    internal void Restore<TReader>(ref TReader reader)
        where TReader : IBinaryReader, allows ref struct
    {
        var state = new byte[Z80StepEmulator.SerializedSize];
        reader.Read(state);
        emulator.Restore(state);
        contention.Restore(ref reader);
        PendingDelay = checked((int)reader.ReadUInt32());
        pendingAction = (ActionRequired)reader.ReadUInt32();
    }
}
