/*
 * Brackets a Port argument through ParenthesesListener's opening and closing writes.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class PortListener : ParenthesesListener<Port>;
