using TordeBex.Ast;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.IO;

/// <summary>
/// The result of assembling: the memory regions written, one per ORG, the END entry point, and the
/// errors found on the nodes. With errors nothing is written.
/// </summary>
public sealed class Output
{
    internal Output(IReadOnlyList<IMemoryRegion> regions, Location? entryPoint, IReadOnlyList<(OakAsmNode Node, Message Error)> errors)
    {
        Regions = regions;
        EntryPoint = entryPoint;
        Errors = errors;
    }

    public IReadOnlyList<IMemoryRegion> Regions { get; }

    public Location? EntryPoint { get; }

    public IReadOnlyList<(OakAsmNode Node, Message Error)> Errors { get; }
}
