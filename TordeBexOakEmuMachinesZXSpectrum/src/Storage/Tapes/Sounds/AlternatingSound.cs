namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;

/// <summary>
/// A sound played <paramref name="count"/> times; as every pulse starts with an edge, repeats of a
/// pulse alternate the level.
/// </summary>
public sealed class AlternatingSound(int count, Sound sound) : Sound
{
    internal override IEnumerable<int> Pulses => Enumerable.Repeat(sound, count).SelectMany(s => s.Pulses);
}
