/*
 * Turns the next instruction in a memory reader into an Opcode. The lookup matches a definition
 * while filling a stack buffer sized to its longest instruction, then CreateOpcode combines the
 * definition and the bytes.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public sealed partial class OpcodeReader
{
    public TordeBex.OakAsm.Ast.Opcode Read<TMemoryReader>(TMemoryReader memoryReader) where TMemoryReader : IMemoryReader, allows ref struct
    {
        // Holds the whole instruction, operand bytes included, for building the opcode.
        Span<byte> bytesRead = stackalloc byte[lookup.MaximumInstructionLength];
        // Read goes on with whatever definition GetOpcodeDefinition returns; TryRead below is the
        // form that reports a failed match.
        var definition = lookup.GetOpcodeDefinition(memoryReader, bytesRead);
        return CreateOpcode(definition, bytesRead);
    }

    public bool TryRead<TMemoryReader>(TMemoryReader memorySequence, [MaybeNullWhen(false)] out TordeBex.OakAsm.Ast.Opcode opcode) where TMemoryReader : IMemoryReader, allows ref struct
    {
        Span<byte> bytesRead = stackalloc byte[lookup.MaximumInstructionLength];
        if (!lookup.TryGetOpcodeDefinition(memorySequence, bytesRead, out var definition))
        {
            opcode = null;
            return false;
        }

        opcode = CreateOpcode(definition, bytesRead);
        return true;
    }
}
