/*
 * Declares a Z80 core's interrupt and halt state as five abstract read-write properties for a
 * subclass to back.
 */
namespace TordeBex.OakCpu.Z80;

public abstract class Z80Interrupts
{
    public abstract bool Halted { get; set; }

    public abstract bool IFF1 { get; set; }

    public abstract bool IFF2 { get; set; }

    public abstract byte IM { get; set; }

    public abstract bool Interrupt { get; set; }
}
