namespace TordeBex.OakEmu.Machines.ZXSpectrum;

/// <summary>
/// Addresses of routines in the 48k ROM.
/// </summary>
public static class Rom
{
    /// <summary>
    /// The LD-BYTES tape loading routine.
    /// </summary>
    public const ushort LD_BYTES = 0x0556;

    /// <summary>
    /// The MAIN-1 routine.
    /// </summary>
    public const ushort MAIN_1 = 0x12A9;

    /// <summary>
    /// The JR at the end of the WAIT-KEY1 routine.
    /// </summary>
    public const ushort WAIT_KEY1_JR_At_End = 0x15E2;

    /// <summary>
    /// The return of the ADD-CH-1 routine.
    /// </summary>
    public const ushort ADD_CH_1_Return = 0x0F91;

    /// <summary>
    /// The return of the ED-KEYS routine.
    /// </summary>
    public const ushort ED_KEYS_Return = 0x0F9F;
}
