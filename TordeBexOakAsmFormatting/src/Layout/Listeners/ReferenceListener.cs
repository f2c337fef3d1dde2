using System.Text;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class ReferenceListener : ArgumentListener<Reference>
{
    protected override void WriteText(StringBuilder assembly, FormattingConfiguration configuration, Reference reference)
    {
        // Label names are written as they are, like labels themselves.
        assembly.Append(reference.Name);
    }
}
