/*
 * Repeating block input whose HL pointer steps down by one.
 */
namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class INDR : InputRepeat
{
    public INDR()
        : base(-1)
    {
    }
}
