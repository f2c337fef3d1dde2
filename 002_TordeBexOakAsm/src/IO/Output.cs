namespace TordeBex.OakAsm.IO;

/// <summary>
/// The result of assembling: the memory regions written, one per ORG, and the END entry point.
/// </summary>
public sealed class Output
{
    internal Output(IReadOnlyList<IMemoryRegion> regions, Location? entryPoint)
    {
        Regions = regions;
        EntryPoint = entryPoint;
    }

    public IReadOnlyList<IMemoryRegion> Regions { get; }

    public Location? EntryPoint { get; }
}
