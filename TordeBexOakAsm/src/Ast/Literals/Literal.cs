using TordeBex.Ast;

namespace TordeBex.OakAsm.Ast.Literals;

/// <summary>
/// The base class for all literals.
/// </summary>
public abstract class Literal : OakAsmNode, IHasLocation
{
    /// <summary>
    /// Private protected limits subclasses to this assembly, so the set of literal node kinds stays
    /// closed.
    /// </summary>
    private protected Literal(NodeType type) : base(type)
    {
    }
    
    /// <summary>
    /// The location of the literal in the source code.
    /// </summary>
    public Location Location { get; private set; }

    /// <inheritdoc />
    void IHasLocation.SetLocation(Location location) => Location = location;
}

/// <summary>
/// The base class for all literals.
/// </summary>
/// <typeparam name="T">The underlying type of the value.</typeparam>
public abstract class Literal<T> : Literal
{
    /// <summary>
    /// The value is fixed at construction; only Location can change afterwards, set through
    /// IHasLocation.
    /// </summary>
    private protected Literal(NodeType type, T value) : base(type)
    {
        Value = value;
    }
    
    /// <summary>
    /// The literal value.
    /// </summary>
    public T Value { get; }
}
