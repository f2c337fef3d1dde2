/*
 * Lets an assembly operand expand into the AST nodes it stands for.
 */
using System.ComponentModel;

namespace TordeBex.OakAsm.Assembly;

[EditorBrowsable(EditorBrowsableState.Never)]
public interface IToNodes
{
    IEnumerable<Ast.OakAsmNode> ToNodes();
}
