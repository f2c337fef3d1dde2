/*
 * Defines the abstract register surface of a Z80 core: each register or register pair is an
 * abstract read-write property that a subclass must back, while the shadow set is supplied once to
 * the constructor and kept. Shadow is virtual so that a subclass can override it with a more
 * specific return type, as Z80InstructionRegisters does.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public abstract class Z80Registers
{
    /// <summary>
    /// Set only by the constructor and never checked for null, so Shadow returns exactly what the
    /// subclass passed in.
    /// </summary>
    private readonly Z80ShadowRegisters shadow;

    protected Z80Registers(Z80ShadowRegisters shadow)
    {
        this.shadow = shadow;
    }

    public abstract byte A { get; set; }

    public abstract ushort AF { get; set; }

    public abstract byte B { get; set; }

    public abstract ushort BC { get; set; }

    public abstract byte C { get; set; }

    public abstract byte D { get; set; }

    public abstract ushort DE { get; set; }

    public abstract byte E { get; set; }

    public abstract byte F { get; set; }

    public abstract byte H { get; set; }

    public abstract ushort HL { get; set; }

    public abstract byte I { get; set; }

    public abstract ushort IR { get; set; }

    public abstract ushort IX { get; set; }

    public abstract byte IXH { get; set; }

    public abstract byte IXL { get; set; }

    public abstract ushort IY { get; set; }

    public abstract byte IYH { get; set; }

    public abstract byte IYL { get; set; }

    public abstract byte L { get; set; }

    public abstract ushort PC { get; set; }

    public abstract byte Q { get; set; }

    public abstract byte R { get; set; }

    public abstract ushort SP { get; set; }

    public abstract byte W { get; set; }

    public abstract ushort WZ { get; set; }

    public abstract byte Z { get; set; }

    public virtual Z80ShadowRegisters Shadow
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => shadow;
    }
}
