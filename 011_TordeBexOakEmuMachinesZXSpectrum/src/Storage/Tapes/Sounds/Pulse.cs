namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;

public sealed class Pulse(int duration) : Sound
{
    public int Duration { get; } = duration;

    internal override IEnumerable<int> Pulses => [Duration];
}
