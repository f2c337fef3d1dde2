/*
 * An instruction node whose definition is attached after parsing. The location pass gives it an
 * address and then advances the location by the definition's Length.
 */
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Ast;

public sealed class Opcode : NamedNode, IIncreasesLocation
{
    /// <summary>
    /// Null until resolution. IsResolved and ToString check this field directly, so they work
    /// before the definition exists.
    /// </summary>
    private OpcodeDefinition? definition;

    internal Opcode(string name, params OakAsmNode[] children)
        : base(NodeType.Opcode, name, children)
    {
    }

    /// <summary>
    /// Builds a placeholder that is already resolved, so both IsResolved and IsUnknown are true.
    /// </summary>
    public static Opcode CreateUnknown()
    {
        return new Opcode(OpcodeDefinition.Unknown.Name)
               {
                   Definition = OpcodeDefinition.Unknown
               };
    }

    public bool IsResolved => definition is not null;
    public bool IsUnknown => definition == OpcodeDefinition.Unknown;

    public OpcodeDefinition Definition
    {
        // Reading this before resolution throws. Check IsResolved first.
        get => definition ?? throw new InvalidOperationException("Opcode definition has not been resolved.");
        internal set => definition = value;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public OpcodeDefinition UnsafeGetDefinition() => definition!;

    public Location Location { get; private set; }

    void IHasLocation.SetLocation(Location location)
    {
        Location = location;
    }

    /// <summary>
    /// Goes through Definition, so reading the length of an unresolved opcode throws.
    /// </summary>
    ushort IIncreasesLocation.Length => Definition.Length;

    public override string ToString()
    {
        if (definition == null)
        {
            return "Opcode";
        }

        return $"Opcode {definition}";
    }
}
