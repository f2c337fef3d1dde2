using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Disassembly.OpcodeReader;

namespace TordeBex.OakAsm.Disassembly;

/// <summary>
/// Prefix tree keyed on opcode bytes. Each root slot is indexed by the first byte, and parameter
/// bytes share a single ParameterNode instead of 256 children.
/// </summary>
public sealed class OpcodeInstructionLookup
{
    private readonly TrieNode[] roots;

    public OpcodeInstructionLookup(IEnumerable<OpcodeDefinition> definitions)
    {
        // Alternatives are flattened in beside their parent, so each one gets its own path through
        // the tree.
        roots = BuildTrie(definitions.SelectMany(DefinitionAndAlternatives), out var maximumInstructionLength);
        MaximumInstructionLength = maximumInstructionLength;
    }
    
    public byte MaximumInstructionLength { get; }

    [SuppressMessage("ReSharper", "HeapView.ClosureAllocation")]
    [SuppressMessage("ReSharper", "HeapView.DelegateAllocation")]
    private static IEnumerable<OpcodeDefinition> DefinitionAndAlternatives(OpcodeDefinition definition)
    {
        yield return definition;
        foreach (var alternative in definition.Alternatives)
        {
            yield return alternative;
        }
    }
    
    /// <summary>
    /// Throws when no definition matches; the message lists every byte consumed before the search
    /// gave up.
    /// </summary>
    public OpcodeDefinition GetOpcodeDefinition<TSequence>(TSequence memorySequence, scoped Span<byte> bytesRead)
        where TSequence : IMemoryReader, allows ref struct
    {
        if (TryGetOpcodeDefinition(memorySequence, bytesRead, out var numberOfBytesRead, out var definition))
        {
            return definition;
        }

        var strings = new string[numberOfBytesRead];
        for (var i = 0; i < numberOfBytesRead; i++)
        {
            strings[i] = $"0x{bytesRead[i]:X2}";
        }
            
        throw new InvalidOperationException($"Could not find opcode {string.Join(", ", strings)}.");
    }
    
    /// <summary>
    /// False also when the reader runs out of bytes before the instruction ends (its "not enough data" exception).
    /// </summary>
    public bool TryGetOpcodeDefinition<TSequence>(TSequence memorySequence, scoped Span<byte> bytesRead, [MaybeNullWhen(false)] out OpcodeDefinition definition)
        where TSequence : IMemoryReader, allows ref struct
    {
        try
        {
            return TryGetOpcodeDefinition(memorySequence, bytesRead, out _, out definition);
        }
        catch (InvalidOperationException)
        {
            definition = null;
            return false;
        }
    }

    /// <summary>
    /// bytesRead must hold at least MaximumInstructionLength bytes. On success it holds the whole
    /// instruction, operand bytes included, because reading continues up to definition.Length.
    /// </summary>
    private bool TryGetOpcodeDefinition<TSequence>(TSequence memorySequence, scoped Span<byte> bytesRead, out int numberOfBytesRead, [MaybeNullWhen(false)] out OpcodeDefinition definition)
        where TSequence : IMemoryReader, allows ref struct
    {
        numberOfBytesRead = 0;
        var instruction = memorySequence.ReadNext();
        bytesRead[numberOfBytesRead++] = instruction;
        // A null root means no definition starts with this byte, so the loop is skipped and the
        // result is false.
        var current = roots[instruction];
        while (current is not null)
        {
            definition = current.OpcodeDefinition;
            if (definition is not null)
            {
                while (numberOfBytesRead < definition.Length)
                {
                    bytesRead[numberOfBytesRead++] = memorySequence.ReadNext();
                }
                return true;
            }

            instruction = memorySequence.ReadNext();
            bytesRead[numberOfBytesRead++] = instruction;
            // A parameter byte takes the ParameterNode whatever its value; otherwise the byte
            // selects a child, and a missing child ends the search.
            current = current.ParameterNode ?? current.Children?[instruction];
        }

        definition = null;
        return false;
    }
    
    private sealed class TrieNode
    {
        public OpcodeDefinition? OpcodeDefinition { get; internal set; }
        public TrieNode? ParameterNode { get; internal set; }
        public TrieNode?[]? Children { get; internal set; }
    }

    private static TrieNode[] BuildTrie(IEnumerable<OpcodeDefinition> definitions, out byte maximumInstructionLength)
    {
        var roots = new TrieNode[256];
        maximumInstructionLength = 0;
        
        foreach (var definition in definitions)
        {
            var definitionInstructions = definition.InstructionTemplate;
            // The first template byte must be literal, because the root array is indexed by it.
            var root = roots[definitionInstructions[0]!.Value];
            root ??= roots[definitionInstructions[0]!.Value] = new TrieNode();
            AddDefinition(definition, root, 1);
            maximumInstructionLength = Math.Max(maximumInstructionLength, definition.Length);
        }

        return roots;
    }
    
    private static void AddDefinition(OpcodeDefinition definition, TrieNode current, int instructionOffset)
    {
        // Passing the end of the template means every byte so far was literal, so this node is
        // where the definition ends.
        if (instructionOffset == definition.InstructionTemplate.Count)
        {
            // We've reached the end of this definition, so just store it. This will be a vacant slot in a higher up node.
            current.OpcodeDefinition = definition;
            return;
        }
        
        var nextInstruction = definition.InstructionTemplate[instructionOffset];
        TrieNode next;
        if (nextInstruction is null)
        {
            // At a parameter node, so process this on the parameter node below. If there are already definitions that share the root at this level then we know that there
            // will be other instructions after this parameter that have different values, as we enforce parameters must be trailing, and we would have a ParameterNode.
            if (current.Children is not null)
            {
                // A byte position cannot be both a literal branch and a parameter, because the
                // lookup would then have no way to tell which one applies.
                throw new InvalidOperationException("Expected no existing child nodes for parameter node.");
            }
            
            // If the definition has only trailing parameters that means we can just store this definition as the edge node.
            if (definition.ParametersAreTrailing)
            {
                // No literal bytes follow, so the match can end here. The lookup then reads the
                // remaining operand bytes using definition.Length.
                current.OpcodeDefinition = definition;
                return;
            }

            current.ParameterNode ??= new TrieNode();
            next = current.ParameterNode;
        }
        else
        {
            // It's a literal instruction, so add child node if not there already.
            var child = current.Children?[nextInstruction.Value];
            if (child is null)
            {
                // Initialize this lazily to save memory.
                current.Children ??= new TrieNode[256];
                child = new TrieNode();
                current.Children[nextInstruction.Value] = child;   
            }
            next = child;
        }

        AddDefinition(definition, next, instructionOffset + 1);
    }
}
