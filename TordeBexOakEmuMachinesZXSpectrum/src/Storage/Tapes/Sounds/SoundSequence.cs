/*
 * Plays each sound's pulses in turn, enumerated lazily.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;

public sealed class SoundSequence(IEnumerable<Sound> sounds) : Sound
{
    internal override IEnumerable<int> Pulses => sounds.SelectMany(s => s.Pulses);
}
