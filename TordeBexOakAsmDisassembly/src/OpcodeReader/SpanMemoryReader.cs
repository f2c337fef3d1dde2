/*
 * Reads a span's bytes one after another. Running past the end throws the
 * InvalidOperationException that TryGetOpcodeDefinition turns into a false result.
 */
namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public ref struct SpanMemoryReader(ReadOnlySpan<byte> memory, ushort startIndex = 0) : IMemoryReader
{
    private readonly ReadOnlySpan<byte> memory = memory;
    private ushort currentIndex = startIndex;
        
    public byte ReadNext() => currentIndex < memory.Length ? memory[currentIndex++] : throw new InvalidOperationException("Not enough data to read an opcode.");
}
