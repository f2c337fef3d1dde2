namespace TordeBex.OakAsm.Ast;

/// <summary>
/// A use of a label by name; the reference resolver sets the label it names.
/// </summary>
public abstract class Reference : NamedNode, IHasLocation
{
    private protected Reference(NodeType type, string name)
        : base(type, name)
    {
    }

    public Label Label { get; internal set; } = null!;

    public Location Location { get; private set; }

    void IHasLocation.SetLocation(Location location)
    {
        Location = location;
    }
}
