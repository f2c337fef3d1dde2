using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes;
using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

namespace TordeBex.Oak.Tests.IO;

/// <summary>
/// The edges a tape plays, and the edges its blocks should give: every pulse starts with an edge;
/// a pause holds a level, with an edge only where that level differs.
/// </summary>
internal sealed class TapeSignal
{
    private readonly List<(int Time, bool Level)> changes = [];
    private int time;
    private bool level;

    public static List<int> Played(Tape tape)
    {
        List<int> edges = [];
        tape.Start();
        bool previous = false;
        int time = 0;
        bool signal = tape.Advance(0);
        while (true)
        {
            if (signal != previous)
            {
                edges.Add(time);
                previous = signal;
            }

            if (tape.CurrentState is FinishedState)
            {
                return edges;
            }

            time++;
            signal = tape.Advance(1);
        }
    }

    public TapeSignal Pulses(IEnumerable<int> lengths, bool? initialLevel = null)
    {
        if (initialLevel is { } start)
        {
            Set(start);
        }

        foreach (int length in lengths)
        {
            Set(!level);
            time += length;
        }

        return this;
    }



    public TapeSignal Bits(byte[] data, int zero, int one, int bitsInLastByte = 8, bool? initialLevel = null) =>
        Pulses(data.SelectMany((b, i) => Enumerable.Range(0, i == data.Length - 1 ? bitsInLastByte : 8)
                                                   .SelectMany(bit => Enumerable.Repeat(((b << bit) & 0x80) != 0 ? one : zero, 2))),
               initialLevel);

    public TapeSignal Pause(int length, bool? pauseLevel = null)
    {
        if (pauseLevel is { } value)
        {
            Set(value);
        }

        time += length;
        return this;
    }

    /// <summary>
    /// Level changes at one time that cancel out are no edge.
    /// </summary>
    public List<int> Edges()
    {
        List<int> edges = [];
        bool current = false;
        foreach (IGrouping<int, (int Time, bool Level)> at in changes.GroupBy(c => c.Time))
        {
            if (at.Last().Level != current)
            {
                edges.Add(at.Key);
                current = at.Last().Level;
            }
        }

        return edges;
    }

    private void Set(bool value)
    {
        level = value;
        changes.Add((time, value));
    }
}
