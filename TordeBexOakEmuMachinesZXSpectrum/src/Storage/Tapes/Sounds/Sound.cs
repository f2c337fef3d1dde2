namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;

/// <summary>
/// A run of pulses: each starts with an edge and holds the level for its length in T-states.
/// </summary>
public abstract class Sound
{
    // The ROM's saving timings in T-states.
    private const int StandardPilotPulse = 2_168;
    private const int StandardHeaderPilotPulses = 8_063;
    private const int StandardDataPilotPulses = 3_223;
    private const int StandardSyncFirstPulse = 667;
    private const int StandardSyncSecondPulse = 735;

    /// <summary>
    /// The pulse lengths in T-states; a zero length is an edge with no wait.
    /// </summary>
    internal abstract IEnumerable<int> Pulses { get; }

    public static Sound PulseSequence(IEnumerable<ushort> pulses) => new SoundSequence(pulses.Select(p => new Pulse(p)));

    public static Sound StandardHeaderPureToneAndSync() => PureToneAndSync(StandardHeaderPilotPulses, StandardPilotPulse, StandardSyncFirstPulse, StandardSyncSecondPulse);

    public static Sound StandardDataPureToneAndSync() => PureToneAndSync(StandardDataPilotPulses, StandardPilotPulse, StandardSyncFirstPulse, StandardSyncSecondPulse);

    /// <summary>
    /// A bit is two pulses of the same length.
    /// </summary>
    public static Sound Bit(int tStates) => new AlternatingSound(2, new Pulse(tStates));

    public static Sound PureTone(int count, int length) => new AlternatingSound(count, new Pulse(length));

    public static Sound PureToneAndSync(int pulses, int pilotLength, int syncFirstLength, int syncSecondLength) => new SoundSequence([PureTone(pulses, pilotLength), new Pulse(syncFirstLength), new Pulse(syncSecondLength)]);
}
