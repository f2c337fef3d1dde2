using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

public sealed class SoundState : PulseState
{
    private readonly Sound sound;

    public SoundState(Sound sound, bool initialLevel) : base(initialLevel)
    {
        this.sound = sound;
    }

    /// <summary>
    /// Starts at the level the previous state ended on.
    /// </summary>
    public SoundState(Sound sound) : base(null)
    {
        this.sound = sound;
    }

    protected override IEnumerable<int> GetPulses() => sound.Pulses;
}
