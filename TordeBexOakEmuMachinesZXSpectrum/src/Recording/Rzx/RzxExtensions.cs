/*
 * Builds a running Spectrum from the snapshot stored in an RZX file. A snapshot tagged OEMU is
 * this emulator's own binary serialization and is deserialized as a whole machine. A Z80-format
 * snapshot is loaded into a new 48K Accurate machine. Any other extension throws, as does a file
 * with no snapshot block.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Fast;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakEmu.Serialization;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

public static class RzxExtensions
{
    public const string OakEmuSnapshotExtension = "OEMU";

    public static ZXSpectrum CreateSpectrum(this RzxFile file, ScreenType screen = ScreenType.Accurate, bool enableSound = false) =>
        file.Snapshot?.CreateSpectrum(screen, enableSound) ?? throw new InvalidDataException("RZX file does not contain a snapshot block.");

    public static ZXSpectrum CreateSpectrum(this RzxSnapshotBlock snapshot, ScreenType screen = ScreenType.Accurate, bool enableSound = false)
    {
        if (snapshot.Extension.Equals(OakEmuSnapshotExtension, StringComparison.OrdinalIgnoreCase))
        {
            // The screen and sound arguments are not applied on this path; the machine comes back
            // as it was serialized.
            return BinarySerializer.Deserialize<ZXSpectrum>(snapshot.SnapshotData.ToArray());
        }

        if (!snapshot.Extension.Equals("Z80", StringComparison.OrdinalIgnoreCase))
        {
            throw new NotSupportedException($"RZX snapshot extension {snapshot.Extension} is not supported.");
        }

        var z80File = Z80Format.Instance.Read(snapshot.SnapshotData.ToArray());
        // A Z80-format snapshot always produces an Accurate machine, which RzxReplayRunner
        // requires for replay.
        var spectrum = ZXSpectrum.Create48k(EmulatorType.Accurate, screen, enableSound);
        spectrum.Load(z80File);
        return spectrum;
    }
}
