/*
 * Reports an error for any named node whose name ends in an apostrophe, except registers. A
 * register may end in ' but a label with the same name fails.
 */
using TordeBex.Ast;
using TordeBex.Ast.Processing;

namespace TordeBex.OakAsm.Ast.Validation;

internal sealed class IdentifierValidator : NodeValidator<AssembleContext, OakAsmNode, NamedNode>
{
    protected override IEnumerable<Message> Validate(AssembleContext context, NamedNode node)
    {
        if (node is not Register && node.Name.EndsWith('\''))
        {
            yield return Message.Error("Identifiers cannot end with '.");
        }
    }
}
