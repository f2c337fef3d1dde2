/*
 * Output state shared by the IO listeners: the regions written so far, the region currently being
 * written, the opcode and parameter in progress, and the entry point. Each ORG opens a new region,
 * and reading CurrentRegion before any ORG throws.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class Context
{
    private readonly List<MemoryRegion> regions = [];
    private MemoryRegion? currentRegion;

    internal Opcode? CurrentOpcode { get; set; }

    internal int CurrentOpcodePosition { get; set; }

    internal Parameter? CurrentParameter { get; set; }

    internal void SetLocation(Location location)
    {
        // Each call starts a new region and keeps the earlier regions in the list.
        currentRegion = new MemoryRegion(location);
        regions.Add(currentRegion);
    }

    internal Location? EntryPoint { get; set; }
    internal IReadOnlyList<MemoryRegion> Regions => regions;

    internal MemoryRegion CurrentRegion => currentRegion ?? throw new InvalidOperationException("No current region.");
}
