/*
 * Brackets a ValueAt argument, as in (IX+$05), through ParenthesesListener.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class ValueAtListener : ParenthesesListener<ValueAt>;
