/*
 * Declares a two-member enum for reporting how an execution ended.
 */
namespace TordeBex.OakEmu.Cpus;

public enum ExecutionResult
{
    /// <summary>
    /// Value 0, so an unset ExecutionResult defaults to Completed.
    /// </summary>
    Completed,
    BreakpointStop
}
