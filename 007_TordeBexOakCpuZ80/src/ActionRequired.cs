namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Bus action a step can request through its ref parameter. None means no transfer is pending.
/// </summary>
public enum ActionRequired
{
    None,
    OpcodeRead,
    MemoryRead,
    MemoryWrite,
    IORead,
    IOWrite
}
