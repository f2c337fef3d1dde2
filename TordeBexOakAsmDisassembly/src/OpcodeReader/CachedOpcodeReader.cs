using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public sealed partial class CachedOpcodeReader(OpcodeInstructionLookup lookup) : IOpcodeReader
{
    [SuppressMessage("ReSharper", "UseIndexFromEndExpression")]
    private TordeBex.OakAsm.Ast.Opcode CreateOpcode(OpcodeDefinition definition, scoped ReadOnlySpan<byte> bytesRead)
    {
        // Example: bytes DD 21 34 12 with length 4 give the key 0xDD213412. With more than 4
        // bytes, the earliest bytes are shifted out.
        var cacheKey = GetCacheKey(bytesRead, definition.Length);
        if (cache.TryGetValue(cacheKey, out var cachedOpcode))
        {
            return cachedOpcode;
        }
        
        var opcode = OpcodeBuilder.BuildOpcode(definition, bytesRead);
        OnOpcodeCreated?.Invoke(opcode);
        // The same Opcode instance is returned for identical bytes, so callers share the node, and
        // OnOpcodeCreated fires only for the first one.
        cache[cacheKey] = opcode;
        
        return opcode;
    }

    /// <remarks>
    /// Cares only about the data read, not the definition; so different opcodes can share the same key. This works because the parameters read (and their sizes) are defined in the opcode
    /// itself, so the same data read will always result in the same parameters. It also means we don't actually need to check for duplicate definitions in the parser.
    /// </remarks>
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    private static uint GetCacheKey(scoped ReadOnlySpan<byte> bytesRead, int length)
    {
        var key = 0U;
        for (var i = 0; i < length; i++)
        {
            key <<= 8;
            key |= bytesRead[i];
        }
        return key;
    }

    private readonly Dictionary<uint, TordeBex.OakAsm.Ast.Opcode> cache = new();

    public Action<TordeBex.OakAsm.Ast.Opcode>? OnOpcodeCreated { get; set; }
}
