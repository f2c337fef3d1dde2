namespace TordeBex.OakEmu.Cpus.Z80;

internal sealed class NullOutputDevice : OutputDevice
{
    public static readonly NullOutputDevice Instance = new();

    private NullOutputDevice()
    {
    }

    public override void Write(ushort port, byte value)
    {
        // Do nothing.
    }

    public override bool CanHandle(ushort port)
    {
        // InputOutput selects this device directly, so CanHandle on it is never called.
        throw new NotSupportedException(); // Used explicitly/internally in InputOutput never through CanHandle.
    }
}
