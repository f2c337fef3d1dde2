namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

/// <summary>
/// Optional hook set on AccurateZXSpectrum. The defaults observe nothing and supply no port values.
/// </summary>
internal abstract class AccurateZXSpectrumExecutionController
{
    /// <summary>
    /// Notification of the opcode read at the instruction fetch cycle.
    /// </summary>
    public virtual void OnOpcodeRead(ushort address, byte opcode)
    {
    }

    /// <summary>
    /// Gives the controller an opportunity to supply the value read from an IO port.
    /// </summary>
    public virtual bool TryRead(ushort port, AccurateZXSpectrumIOReadKind kind, out byte value)
    {
        // Returning false leaves the read to devices and the ULA. The value is then unused.
        value = 0;
        return false;
    }

    /// <summary>
    /// Notification of an IO port read by the Z80.
    /// </summary>
    public virtual void OnRead(ushort port, AccurateZXSpectrumIOReadKind kind, byte value)
    {
    }
}
