/*
 * Caches built opcodes in a trie keyed by the exact instruction bytes, with one 256-slot child
 * array per level. Repeated byte sequences return the same Opcode instance, and OnOpcodeCreated
 * fires only when an opcode is first built. CreateOpcode checks the cache first; on a miss it
 * builds the opcode, stores it, then notifies.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

public sealed partial class TrieCachedOpcodeReader(OpcodeInstructionLookup lookup) : IOpcodeReader
{
    private TordeBex.OakAsm.Ast.Opcode CreateOpcode(OpcodeDefinition definition, scoped ReadOnlySpan<byte> bytesRead)
    {
        var opcode = TryGetFromCache(bytesRead);
        if (opcode is not null)
        {
            return opcode;
        }
        
        opcode = OpcodeBuilder.BuildOpcode(definition, bytesRead);
        AddToCache(opcode, bytesRead);
        OnOpcodeCreated?.Invoke(opcode);
        return opcode;
    }

    private void AddToCache(TordeBex.OakAsm.Ast.Opcode opcode, scoped ReadOnlySpan<byte> bytesRead)
    {
        var current = root;
        // Walks exactly Definition.Length bytes, creating child arrays and nodes as needed. For
        // example, bytes 0x3E 0x05 store the opcode at root, then slot 0x3E, then slot 0x05.
        for (var i = 0; i < opcode.Definition.Length; i++)
        {
            current.Children ??= new TrieNode[256];
            var instruction = bytesRead[i];
            // A ref to the array slot lets ??= write the new node into the array itself.
            ref var next = ref current.Children[instruction];
            next ??= new TrieNode();
            current = next;
        }

        current.Opcode = opcode;
    }

    private TordeBex.OakAsm.Ast.Opcode? TryGetFromCache(scoped ReadOnlySpan<byte> bytesRead)
    {
        var index = 0;
        var current = root;
        while (current is not null)
        {
            // Returns the first opcode met along the path; the lookup has no length to check
            // against.
            if (current.Opcode is not null)
            {
                return current.Opcode;
            }

            if (current.Children is null)
            {
                return null;
            }
            
            var instruction = bytesRead[index++];
            current = current.Children[instruction];
            
        }
        return null;
    }
    
    private sealed class TrieNode
    {
        public TordeBex.OakAsm.Ast.Opcode? Opcode { get; internal set; }
        public TrieNode[]? Children { get; internal set; }
    }

    private readonly TrieNode root = new();

    public Action<TordeBex.OakAsm.Ast.Opcode>? OnOpcodeCreated { get; set; }
}
