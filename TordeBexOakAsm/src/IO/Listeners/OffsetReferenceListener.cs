/*
 * Writes a relative distance: the target value minus the end address of the enclosing instruction.
 * The result must fit a signed byte.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.IO.Listeners;

internal sealed class OffsetReferenceListener : IOListener<OffsetReference>
{
    protected override void ListenToNode(Context context, OffsetReference offsetReference)
    {
        // The parent must be the sized node, the opcode, whose address and length define the base.
        var increasesLocation = (IIncreasesLocation)offsetReference.Parent!;
        // An instruction of length 2 at 0x8000 targeting 0x8010 gives 16. The ushort operands
        // widen to int, so negative results survive.
        var delta = offsetReference.Label.EquOrLocation - (ushort)increasesLocation.Location - increasesLocation.Length;
        if (delta > 127 || delta < -128)
        {
            // An out-of-range distance throws instead of being reported as a node error.
            throw new InvalidOperationException($"Offset {delta} is out of the allowed range of -128 -> +127.");
        }

        context.CurrentRegion.Write((byte)delta);
    }
}
