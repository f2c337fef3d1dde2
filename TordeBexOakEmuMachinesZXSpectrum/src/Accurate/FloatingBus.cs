/*
 * Supplies the value of an unclaimed port read. It returns the memory byte the ULA display fetch
 * schedule has one T-state after the given frame position, or 0xFF when nothing is fetched then.
 */
using System;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

internal sealed class FloatingBus
{
    private const byte UndrivenBusValue = 0xFF;
    private const int SampleOffset = 1;
    private Func<ushort, byte> readByteFromMemory;

    public FloatingBus(Func<ushort, byte> readByteFromMemory)
    {
        this.readByteFromMemory = readByteFromMemory;
    }

    public byte Read(int tStatesInCurrentFrame)
    {
        if (UlaFetchSchedule.GetDisplayFetchAt(tStatesInCurrentFrame + SampleOffset) is not { } displayFetch)
        {
            return UndrivenBusValue;
        }

        return readByteFromMemory(displayFetch.Address);
    }
}
