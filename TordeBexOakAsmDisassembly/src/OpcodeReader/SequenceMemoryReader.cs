using System.Buffers;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

/// <summary>
/// Reads from a <see cref="ReadOnlySequence{T}"/>; reading past its end throws.
/// </summary>
public ref struct SequenceMemoryReader(ReadOnlySequence<byte> memory) : IMemoryReader
{
    private SequenceReader<byte> reader = new(memory);

    public byte ReadNext() => reader.TryRead(out var value) ? value : throw new InvalidOperationException("Not enough data to read an opcode.");
}
