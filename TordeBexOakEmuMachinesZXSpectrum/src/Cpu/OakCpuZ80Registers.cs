/*
 * Exposes an OakCpu Z80Registers set through the emulator's Z80Registers abstraction. Every
 * register property reads and writes the wrapped object directly, so nothing is cached and a
 * change made on either side is seen on the other at once. The alternate register set is wrapped
 * separately and handed to the base class.
 */
using TordeBex.OakCpu.Z80;
using TordeBex.OakEmu.Cpus.Z80;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

internal sealed class OakCpuZ80Registers : Z80Registers
{
    private readonly TordeBex.OakCpu.Z80.Z80Registers registers;

    /// <summary>
    /// The shadow wrapper is built from registers.Shadow inside the base call, before
    /// this.registers is assigned, so the base constructor gets its alternate set without touching
    /// the main one.
    /// </summary>
    public OakCpuZ80Registers(TordeBex.OakCpu.Z80.Z80Registers registers)
        : base(new OakCpuZ80ShadowRegisters(registers.Shadow))
    {
        this.registers = registers;
    }

    public override ushort AF
    {
        get => registers.AF;
        set => registers.AF = value;
    }

    public override ushort BC
    {
        get => registers.BC;
        set => registers.BC = value;
    }

    public override ushort DE
    {
        get => registers.DE;
        set => registers.DE = value;
    }

    public override ushort HL
    {
        get => registers.HL;
        set => registers.HL = value;
    }

    public override ushort IX
    {
        get => registers.IX;
        set => registers.IX = value;
    }

    public override ushort IY
    {
        get => registers.IY;
        set => registers.IY = value;
    }

    public override ushort SP
    {
        get => registers.SP;
        set => registers.SP = value;
    }

    public override ushort PC
    {
        get => registers.PC;
        set => registers.PC = value;
    }

    public override ushort WZ
    {
        get => registers.WZ;
        set => registers.WZ = value;
    }

    public override byte I
    {
        get => registers.I;
        set => registers.I = value;
    }

    public override byte R
    {
        get => registers.R;
        set => registers.R = value;
    }

    public override byte Q
    {
        get => registers.Q;
        set => registers.Q = value;
    }
}
