using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    public static Org ORG(ushort address) => new(new Location(address));

    public static DefB DEFB(DataValue value, params DataValue[] others) => new(value, others);

    public static DefW DEFW(ushort word, params ushort[] others) => new(word, others);

    /// <summary>
    /// A value up to 255 is a byte constant, a larger one a word; the label before it names it.
    /// </summary>
    public static Equ EQU(byte value) => new(value);

    public static Equ EQU(ushort value) => new(value);

    public static End END(ushort entryPoint) => new(new Location(entryPoint));

    /// <summary>
    /// A label at this place; a name starting with a dot is local to the global label before it.
    /// </summary>
    public static Label Label(string name) => new(name);
}
