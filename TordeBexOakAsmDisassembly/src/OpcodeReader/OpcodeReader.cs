/*
 * Builds a fresh Opcode on every CreateOpcode call through OpcodeBuilder, with no caching.
 * OnOpcodeCreated is invoked for each one.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public sealed partial class OpcodeReader(OpcodeInstructionLookup lookup) : IOpcodeReader
{
    private TordeBex.OakAsm.Ast.Opcode CreateOpcode(Ast.Resolution.Opcodes.OpcodeDefinition definition, scoped ReadOnlySpan<byte> bytesRead)
    {
        var opcode = OpcodeBuilder.BuildOpcode(definition, bytesRead);
        OnOpcodeCreated?.Invoke(opcode);
        return opcode;
    }

    public Action<TordeBex.OakAsm.Ast.Opcode>? OnOpcodeCreated { get; set; }
}
