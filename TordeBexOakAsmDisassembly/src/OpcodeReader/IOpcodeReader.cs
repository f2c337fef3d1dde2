/*
 * Decodes one instruction from a byte reader. Readers are taken by value, so a ref struct reader's
 * position in the caller does not advance.
 */
using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public interface IOpcodeReader
{
    Action<TordeBex.OakAsm.Ast.Opcode>? OnOpcodeCreated { get; set; }

    TordeBex.OakAsm.Ast.Opcode Read<TMemoryReader>(TMemoryReader memoryReader) where TMemoryReader : IMemoryReader, allows ref struct;

    bool TryRead<TMemoryReader>(TMemoryReader memorySequence, [MaybeNullWhen(false)] out TordeBex.OakAsm.Ast.Opcode opcode) where TMemoryReader : IMemoryReader, allows ref struct;
}
