/*
 * Per-run settings. The KnownLabels dictionary cannot be replaced, but entries can be added to it.
 */
namespace TordeBex.OakAsm.Disassembly;

public sealed class DisassemblerOptions
{
    public Dictionary<ushort, string> KnownLabels { get; } = new();
    public bool FollowJumps { get; init; } = true;
    public ushort? ExcludeBefore { get; init; }
}
