/*
 * The alternate AF, BC, DE and HL pairs that back-ends supply.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

public abstract class Z80ShadowRegisters
{
    private protected Z80ShadowRegisters()
    {
    }

    public abstract ushort AF { get; set; }

    public abstract ushort BC { get; set; }

    public abstract ushort DE { get; set; }

    public abstract ushort HL { get; set; }
}
