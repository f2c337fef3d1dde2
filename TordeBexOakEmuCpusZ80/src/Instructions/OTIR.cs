/*
 * Repeating block output whose HL pointer steps up by one.
 */
namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class OTIR : OutputBlockRepeat
{
    public OTIR()
        : base(+1)
    {
    }
}
