/*
 * A named address that can stand for a value instead: when an EQU directive is its next sibling,
 * the EQU's byte or word is used. Reference listeners read EquOrLocation or ByteValue to get the
 * number they emit.
 */
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Ast;

public sealed class Label : NamedNode, IHasLocation
{
    private Label()
        : base(NodeType.Label)
    {
    }

    internal Label(string name)
        : base(NodeType.Label, name)
    {
    }

    /// <summary>
    /// A leading '.' marks a local label. An empty name would make Name[0] throw.
    /// </summary>
    public bool IsLocal => Name[0] == '.';

    public Location Location { get; private set; }

    void IHasLocation.SetLocation(Location address)
    {
        // The address is rebuilt from its ushort value.
        Location = new Location((ushort)address);
    }

    /// <summary>
    /// The EQU value (byte or word) when the next sibling is an EQU, else the label's own address.
    /// </summary>
    public ushort EquOrLocation
    {
        get
        {
            var equ = GetEquOrNull();
            // A byte literal in the EQU is checked first. If there is none, the EQU must hold a
            // single WordLiteral.
            if (equ?.Children.FirstIfTypeOrDefault<ByteLiteral>() is { } byteLiteral)
            {
                return byteLiteral.Value;
            }

            // With no following EQU, equ is null and the label's own address is used. For example,
            // a label placed at 0x8000 yields 0x8000, while a label followed by an EQU of 5 yields
            // 5.
            return equ?.Children.SingleOfType<WordLiteral>().Value ?? (ushort)Location;
        }
    }

    public byte ByteValue
    {
        get
        {
            // Only labels followed by an EQU have a byte value. Otherwise this throws, and the EQU
            // must contain a single ByteLiteral.
            var equ = GetEquOrNull() ?? throw new InvalidOperationException("Directive is not an EQU containing to a byte.");
            return equ.Children.SingleOfType<ByteLiteral>().Value;
        }
    }

    private Equ? GetEquOrNull()
    {
        // Only the immediately following sibling is considered. An EQU separated from the label by
        // any other node does not count.
        if (NextSibling is Equ equ)
        {
            return equ;
        }

        return null;
    }
}
