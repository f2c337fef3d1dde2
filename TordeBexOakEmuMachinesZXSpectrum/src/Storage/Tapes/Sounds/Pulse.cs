/*
 * A sound of one pulse held for the given T-states.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;

public sealed class Pulse(int duration) : Sound
{
    internal override IEnumerable<int> Pulses => [duration];
}
