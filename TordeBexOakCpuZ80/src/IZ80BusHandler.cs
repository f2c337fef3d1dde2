namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Handles actions required (memory/IO read and write) from a Z80 during execution.
/// </summary>
public interface IZ80BusHandler
{
    /// <summary>
    /// Called when the Z80 requires an action (memory/IO read or write).
    /// </summary>
    /// <param name="actionRequired">The type of action required.</param>
    /// <param name="address">The memory or I/O port address.</param>
    /// <param name="data">The data on the bus.</param>
    void OnActionRequired(ActionRequired actionRequired, ushort address, byte data);
}
