/*
 * Marks an unclaimed input port in InputOutput's cache; reads from it return 0xFF.
 */
namespace TordeBex.OakEmu.Cpus.Z80;

internal sealed class NullInputDevice : InputDevice
{
    public static readonly NullInputDevice Instance = new();

    private NullInputDevice()
    {
    }

    public override byte Read(ushort port)
    {
        return 0xff;
    }

    public override bool CanHandle(ushort port)
    {
        throw new NotSupportedException(); // Used explicitly/internally in InputOutput never through CanHandle.
    }
}
