/*
 * Gives Port nodes the base parameter selection and adds no handling of its own.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class PortListener : IOListener<Port>
{
}
