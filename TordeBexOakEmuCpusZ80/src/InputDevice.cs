/*
 * A device whose Read supplies the byte for a port it claims.
 */
namespace TordeBex.OakEmu.Cpus.Z80;

public abstract class InputDevice : IODevice
{
    public abstract byte Read(ushort port);
}
