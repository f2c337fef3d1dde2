/*
 * A device that receives each byte written to a port it claims.
 */
namespace TordeBex.OakEmu.Cpus.Z80;

public abstract class OutputDevice : IODevice
{
    public abstract void Write(ushort port, byte value);
}
