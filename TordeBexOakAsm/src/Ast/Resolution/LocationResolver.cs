/*
 * Assigns addresses in document order. An ORG sets the running location, each node that has a
 * location receives the current value, and nodes with a size then advance the location by their
 * length.
 */
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast.Directives;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class LocationResolver : OrderedProcessor<AssembleContext, OakAsmNode>
{
    public override OakAsmNode Process(AssembleContext context, OakAsmNode node)
    {
        switch (node)
        {
            // Org is matched before IHasLocation, so an Org only sets the running location and
            // never receives one.
            case Org org:
                context.Location = org.Location;
                break;
            case IHasLocation hasLocation:
            {
                // Before any ORG sets it, the location is unresolved and the node gets an error
                // instead of an address.
                if (context.Location.IsResolved)
                {
                    hasLocation.SetLocation(context.Location);
                }
                else
                {
                    node.AddError("Could not determine target memory location.");
                }

                break;
            }
        }

        // The advance comes after assignment, so each node gets its own start address. An opcode
        // of length 3 placed at 0x8000 moves the location to 0x8003.
        if (node is IIncreasesLocation increasesLocation)
        {
            // An unresolved location is left as it is rather than advanced.
            if (context.Location.IsResolved)
            {
                context.Location += increasesLocation.Length;
            }
        }

        return node;
    }
}
