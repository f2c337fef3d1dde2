/*
 * Bundles the state for one disassembly run. File gets its own copy of the bytes through ToArray,
 * while Memory keeps the caller's original buffer.
 */
using TordeBex.Ast.Position;

namespace TordeBex.OakAsm.Disassembly;

internal sealed class DisassemblerContext(DisassemblerOptions options, string fileName, ReadOnlyMemory<byte> memory)
{
    public DisassemblerQueue Queue { get; } = new();
    public DisassemblerOptions Options { get; } = options;
    public BinaryFile File { get; } = new(fileName, memory.ToArray());
    public ReadOnlyMemory<byte> Memory { get; } = memory;
}
