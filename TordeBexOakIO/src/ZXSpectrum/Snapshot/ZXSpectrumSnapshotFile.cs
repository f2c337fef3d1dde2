namespace TordeBex.OakIO.ZXSpectrum.Snapshot;

/// <summary>
/// A file holding a ZX Spectrum's memory image and registers.
/// </summary>
public abstract class ZXSpectrumSnapshotFile(FileFormat format) : IOFile(format)
{
    public abstract RegisterSnapshot Registers { get; }
}
