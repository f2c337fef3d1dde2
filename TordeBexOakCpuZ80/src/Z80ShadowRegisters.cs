/*
 * Declares the four 16-bit shadow register pairs as abstract properties, with no 8-bit halves.
 */
namespace TordeBex.OakCpu.Z80;

public abstract class Z80ShadowRegisters
{
    public abstract ushort AF { get; set; }

    public abstract ushort BC { get; set; }

    public abstract ushort DE { get; set; }

    public abstract ushort HL { get; set; }
}
