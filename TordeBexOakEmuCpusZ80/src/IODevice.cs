/*
 * Base for port devices; InputOutput caches each CanHandle answer per port.
 */
namespace TordeBex.OakEmu.Cpus.Z80;

public abstract class IODevice
{
    public abstract bool CanHandle(ushort port);
}
