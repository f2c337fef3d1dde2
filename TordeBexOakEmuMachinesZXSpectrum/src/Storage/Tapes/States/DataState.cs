using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

/// <summary>
/// Bytes played most significant bit first, each bit as the zero or one sound, then an optional
/// tail pulse.
/// </summary>
public sealed class DataState : PulseState
{
    // The ROM's bit pulses in T-states.
    private const int StandardZeroBitPulse = 855;
    private const int StandardOneBitPulse = 1_710;

    private readonly byte[] data;
    private readonly Sound zeroBit;
    private readonly Sound oneBit;
    private readonly int tail;
    private readonly int usedBitsInLastByte;

    /// <summary>
    /// At the ROM's timings, from the level the previous state ended on.
    /// </summary>
    public DataState(byte[] data) : this(data, Sound.Bit(StandardZeroBitPulse), Sound.Bit(StandardOneBitPulse), 0, 8, null)
    {
    }

    public DataState(byte[] data, Sound zeroBit, Sound oneBit, int tail, int usedBitsInLastByte, bool initialLevel) : this(data, zeroBit, oneBit, tail, usedBitsInLastByte, (bool?)initialLevel)
    {
    }

    private DataState(byte[] data, Sound zeroBit, Sound oneBit, int tail, int usedBitsInLastByte, bool? initialLevel) : base(initialLevel)
    {
        this.data = data;
        this.zeroBit = zeroBit;
        this.oneBit = oneBit;
        this.tail = tail;
        this.usedBitsInLastByte = usedBitsInLastByte;
    }

    protected override IEnumerable<int> GetPulses()
    {
        for (int index = 0; index < data.Length; index++)
        {
            int bits = index == data.Length - 1 ? usedBitsInLastByte : 8;
            for (int bit = 0; bit < bits; bit++)
            {
                Sound sound = ((data[index] << bit) & 0x80) != 0 ? oneBit : zeroBit;
                foreach (int pulse in sound.Pulses)
                {
                    yield return pulse;
                }
            }
        }

        if (tail > 0)
        {
            yield return tail;
        }
    }
}
