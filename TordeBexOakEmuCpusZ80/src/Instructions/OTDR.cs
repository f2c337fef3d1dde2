/*
 * Repeating block output whose HL pointer steps down by one.
 */
namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class OTDR : OutputBlockRepeat
{
    public OTDR()
        : base(-1)
    {
    }
}
