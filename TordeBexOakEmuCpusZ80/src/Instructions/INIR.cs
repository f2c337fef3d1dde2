/*
 * Repeating block input whose HL pointer steps up by one.
 */
namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class INIR : InputRepeat
{
    public INIR()
        : base(+1)
    {
    }
}
