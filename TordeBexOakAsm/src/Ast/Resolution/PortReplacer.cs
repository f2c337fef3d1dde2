/*
 * Replaces a ValueAt whose opcode parameter is Port or PortInRegister with a Port node that takes
 * over its children; any other ValueAt returns null.
 */
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class PortReplacer : ArgumentReplacer<ValueAt>
{
    protected override OakAsmNode? Replace(AssembleContext context, ValueAt valueAt)
    {
        if (!TryGetParameter(valueAt, out var parameter) || parameter.Type is not (ParameterType.Port or ParameterType.PortInRegister))
        {
            return null;
        }

        var port = new Port([]);
        port.Children.Move(valueAt.Children);

        return port;
    }
}
