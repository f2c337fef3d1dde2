namespace TordeBex.OakEmu.Cpus.Z80;

/// <summary>
/// The stored values are 0 to 2, and each matches the number used in the IM n instruction.
/// </summary>
public enum InterruptMode : byte
{
    // ReSharper disable once InconsistentNaming
    IM0 = 0,
    // ReSharper disable once InconsistentNaming
    IM1 = 1,
    // ReSharper disable once InconsistentNaming
    IM2 = 2
}
