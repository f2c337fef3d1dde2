using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TordeBex.OakAsm.Ast.Resolution.Opcodes;

/// <summary>
/// Represents a lookup table for opcode definitions, allowing retrieval of opcodes by their names.
/// </summary>
/// <remarks>Use this class to efficiently find all opcode definitions that match a given name. Name comparisons are
/// case-insensitive. The lookup is optimized for fast retrieval and is suitable for scenarios such as assembling or
/// disassembling machine code, where multiple opcodes may share the same name but differ in parameters.</remarks>
public sealed class OpcodeNameLookup
{
    private readonly FrozenDictionary<string, IReadOnlyList<OpcodeDefinition>> opcodesByName;

    /// <summary>
    /// Initializes a new instance of the <see cref="OpcodeNameLookup"/> class using the specified opcode definitions.
    /// </summary>
    /// <param name="definitions">An enumerable collection of opcode definitions to be organized and accessible by their names. Cannot be null.</param>
    public OpcodeNameLookup(IEnumerable<OpcodeDefinition> definitions)
    {
        // Definitions that share a name are grouped under one key and matched ignoring case, so
        // "ld" and "LD" find the same list.
        opcodesByName = definitions.GroupBy(c => c.Name)
                                    .ToFrozenDictionary(g => g.Key, g => (IReadOnlyList<OpcodeDefinition>)g.ToArray(), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether the opcode name collection contains an entry with the specified name.
    /// </summary>
    /// <param name="name">The name to locate in the collection. Cannot be null.</param>
    /// <returns>true if the collection contains an entry with the specified name; otherwise, false.</returns>
    public bool Contains(string name) => opcodesByName.ContainsKey(name);
    
    /// <summary>
    /// Attempts to retrieve the list of opcode definitions associated with the specified name.
    /// </summary>
    /// <param name="name">The name of the opcode to look up. Cannot be null.</param>
    /// <param name="definitions">When this method returns, contains the list of opcode definitions for the specified name if found; otherwise,
    /// null.</param>
    /// <returns>true if opcode definitions for the specified name were found; otherwise, false.</returns>
    public bool TryGet(string name, [NotNullWhen(true)] out IReadOnlyList<OpcodeDefinition>? definitions) => 
        opcodesByName.TryGetValue(name, out definitions);
}
