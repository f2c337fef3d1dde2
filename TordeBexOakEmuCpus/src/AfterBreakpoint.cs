/*
 * Tells Step what to do after a breakpoint handler returns.
 */
namespace TordeBex.OakEmu.Cpus
{
    public enum AfterBreakpoint
    {
        Execute,
        Nothing,
        Skip,
        Stop,
        SkipThenStop
    }
}
