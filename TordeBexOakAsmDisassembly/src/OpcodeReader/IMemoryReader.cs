/*
 * Supplies instruction bytes, consumed one at a time in order.
 */
namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public interface IMemoryReader
{
    byte ReadNext();
}
