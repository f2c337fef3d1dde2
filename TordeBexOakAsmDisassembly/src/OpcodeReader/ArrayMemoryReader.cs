/*
 * Reads an array's bytes one after another. Reading past the end raises IndexOutOfRangeException
 * rather than the "not enough data" error.
 */
namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public ref struct ArrayMemoryReader(byte[] memory, ushort startIndex = 0) : IMemoryReader
{
    private readonly byte[] memory = memory;
    private ushort currentIndex = startIndex;
        
    public byte ReadNext() => memory[currentIndex++];
}
