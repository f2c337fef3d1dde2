namespace TordeBex.OakCpu.Z80;

using System;

/// <summary>
/// Bit flags representing the state of Z80 CPU control pins after a cycle.
/// </summary>
[Flags]
public enum Z80Pins : byte
{
    /// <summary>
    /// Each pin is a single bit, so states combine within one byte.
    /// </summary>
    None = 0,
    M1 = 1,
    MREQ = 2,
    IORQ = 4,
    RD = 8,
    WR = 16,
    RFSH = 32,
    HALT = 64,
}
