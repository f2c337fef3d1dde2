/*
 * Works out how many T-states the ULA delays a CPU bus cycle at the current frame position.
 * TStatesInCurrentFrame stays in [0, TStatesPerFrame); Elapse advances it and wraps it, and it
 * indexes the early- or late-timing contention table. previousIORQ records whether the last query
 * was an IO cycle, so an even port is contended only on the first IO tick of a run. State can be
 * saved with a BinaryWriter or a generic writer.
 */
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Serialization;
using System.IO;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

internal sealed class Contention
{
    private const int TStatesPerFrame = UlaTiming.TStatesPerFrame;
    /// <summary>
    /// BinaryWriter writes the int as four bytes and the bool as one, which gives these five.
    /// </summary>
    internal const int SerializedSize = 5;

    private readonly ContentionTable contentionTable;
    /// <summary>
    /// A non-IO query clears this, and StartFrame clears it too.
    /// </summary>
    private bool previousIORQ;

    public Contention(bool earlyTimings = true)
        : this(0, earlyTimings)
    {
    }

    internal Contention(int tStatesInCurrentFrame, bool earlyTimings)
    {
        ValidateTStatesInCurrentFrame(tStatesInCurrentFrame);
        // The choice is fixed at construction, and IsEarlyTimings recovers it by reference
        // comparison.
        contentionTable = earlyTimings ? ContentionTable.EarlyTimings : ContentionTable.LateTimings;
        TStatesInCurrentFrame = tStatesInCurrentFrame;
    }

    public int TStatesInCurrentFrame { get; private set; }

    public bool IsEarlyTimings => ReferenceEquals(contentionTable, ContentionTable.EarlyTimings);

    internal void StartFrame()
    {
        TStatesInCurrentFrame = 0;
        previousIORQ = false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int CalculateDelay(Z80Pins pins, ushort address)
    {
        // Even ports are contended only on the first IO tick of a run, wherever they sit in
        // memory. Odd ports are contended on every IO tick when their address is in the contended
        // range.
        if ((pins & Z80Pins.IORQ) != 0)
        {
            bool firstIORQ = !previousIORQ;
            previousIORQ = true;

            if ((address & 1) == 0)
            {
                return firstIORQ ? contentionTable.GetContentionAt(TStatesInCurrentFrame) : 0;
            }

            return IsContendedAddress(address) ? contentionTable.GetContentionAt(TStatesInCurrentFrame) : 0;
        }

        previousIORQ = false;
        // A cycle with MREQ or WR asserted gets no delay. Only cycles with neither pin are checked
        // against the contended range.
        if ((pins & (Z80Pins.MREQ | Z80Pins.WR)) != 0)
        {
            return 0;
        }

        return IsContendedAddress(address) ? contentionTable.GetContentionAt(TStatesInCurrentFrame) : 0;
    }

    /// <summary>
    /// Wraps by subtracting one frame. With the position at TStatesPerFrame - 2, Elapse(5) leaves
    /// it at 3. Negative input throws and zero does nothing.
    /// </summary>
    public void Elapse(int tStates = 1)
    {
        System.ArgumentOutOfRangeException.ThrowIfNegative(tStates);
        if (tStates == 0)
        {
            return;
        }

        int tStatesInCurrentFrame = TStatesInCurrentFrame + tStates;
        if (tStatesInCurrentFrame < TStatesPerFrame)
        {
            TStatesInCurrentFrame = tStatesInCurrentFrame;
        }
        else
        {
            TStatesInCurrentFrame = tStatesInCurrentFrame - TStatesPerFrame;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsContendedAddress(ushort address) => (address & 0xC000) == 0x4000;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ValidateTStatesInCurrentFrame(int tStatesInCurrentFrame)
    {
        System.ArgumentOutOfRangeException.ThrowIfNegative(tStatesInCurrentFrame);
        System.ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(tStatesInCurrentFrame, TStatesPerFrame);
    }

    internal void Serialize(BinaryWriter writer)
    {
        System.ArgumentNullException.ThrowIfNull(writer);

        writer.Write(TStatesInCurrentFrame);
        writer.Write(previousIORQ);
    }

    /// <summary>
    /// Fields are read in the order Serialize wrote them, and an out-of-frame position throws
    /// before any state changes.
    /// </summary>
    internal void Restore(BinaryReader reader)
    {
        System.ArgumentNullException.ThrowIfNull(reader);

        int tStatesInCurrentFrame = reader.ReadInt32();
        ValidateTStatesInCurrentFrame(tStatesInCurrentFrame);
        TStatesInCurrentFrame = tStatesInCurrentFrame;
        previousIORQ = reader.ReadBoolean();
    }

    internal void Serialize<TWriter>(ref TWriter writer)
        where TWriter : IBinaryWriter, allows ref struct
    {
        writer.Write((uint)TStatesInCurrentFrame);
        writer.Write(previousIORQ);
    }

    internal void Restore<TReader>(ref TReader reader)
        where TReader : IBinaryReader, allows ref struct
    {
        // The checked cast throws OverflowException for values above int.MaxValue. Values that fit
        // are then range-checked.
        int tStatesInCurrentFrame = checked((int)reader.ReadUInt32());
        ValidateTStatesInCurrentFrame(tStatesInCurrentFrame);
        TStatesInCurrentFrame = tStatesInCurrentFrame;
        previousIORQ = reader.ReadBool();
    }
}
