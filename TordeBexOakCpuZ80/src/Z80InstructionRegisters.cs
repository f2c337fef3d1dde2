/*
 * Exposes a Z80InstructionEmulator's registers through the abstract Z80Registers API by forwarding
 * every property get and set to the emulator member of the same name. Nothing is stored here, so a
 * value written through this object is read back from the emulator, and changes the emulator makes
 * show up on the next read. The constructor builds a Z80InstructionShadowRegisters over the same
 * emulator and hands it to the base class, which is why Shadow can safely cast it back to that
 * type.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Sealed, and creatable only inside this assembly through the internal constructor, so each
/// instance is tied to the emulator passed to that constructor.
/// </summary>
public sealed class Z80InstructionRegisters : Z80Registers
{
    /// <summary>
    /// Target of every forwarded accessor; readonly, so an instance never switches to another
    /// emulator after construction.
    /// </summary>
    private readonly Z80InstructionEmulator emulator;

    /// <summary>
    /// The same emulator backs both this view and its shadow view, so the two always describe one
    /// CPU state. No null check is made here, so a null emulator only fails with a
    /// NullReferenceException on the first register access.
    /// </summary>
    internal Z80InstructionRegisters(Z80InstructionEmulator emulator)
        : base(new Z80InstructionShadowRegisters(emulator))
    {
        this.emulator = emulator;
    }

    public override byte A
    {
        // AggressiveInlining asks the JIT to inline this one-line forward into its callers; it is
        // only a hint, and the same attribute sits on every accessor below.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.A;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.A = value;
    }

    /// <summary>
    /// The 16-bit pair is forwarded as a whole to emulator.AF rather than built from A and F here,
    /// so how a pair and its 8-bit halves stay in step is decided entirely by the emulator.
    /// </summary>
    public override ushort AF
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.AF;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.AF = value;
    }

    public override byte B
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.B;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.B = value;
    }

    public override ushort BC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.BC;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.BC = value;
    }

    public override byte C
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.C;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.C = value;
    }

    public override byte D
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.D;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.D = value;
    }

    public override ushort DE
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.DE;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.DE = value;
    }

    public override byte E
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.E;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.E = value;
    }

    public override byte F
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.F;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.F = value;
    }

    public override byte H
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.H;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.H = value;
    }

    public override ushort HL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.HL;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.HL = value;
    }

    public override byte I
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.I;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.I = value;
    }

    public override ushort IR
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.IR;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.IR = value;
    }

    public override ushort IX
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.IX;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.IX = value;
    }

    public override byte IXH
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.IXH;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.IXH = value;
    }

    public override byte IXL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.IXL;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.IXL = value;
    }

    public override ushort IY
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.IY;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.IY = value;
    }

    public override byte IYH
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.IYH;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.IYH = value;
    }

    public override byte IYL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.IYL;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.IYL = value;
    }

    public override byte L
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.L;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.L = value;
    }

    public override ushort PC
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.PC;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.PC = value;
    }

    public override byte Q
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.Q;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.Q = value;
    }

    public override byte R
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.R;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.R = value;
    }

    public override ushort SP
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.SP;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.SP = value;
    }

    public override byte W
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.W;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.W = value;
    }

    /// <summary>
    /// Forwarded whole like every other pair, while W and Z have their own separate forwards above
    /// and below.
    /// </summary>
    public override ushort WZ
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.WZ;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.WZ = value;
    }

    public override byte Z
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emulator.Z;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => emulator.Z = value;
    }

    /// <summary>
    /// Overrides with a narrower return type, a covariant return that needs C# 9 or later, so
    /// callers get the shadow view without casting. The cast cannot fail, because the only
    /// constructor passes a Z80InstructionShadowRegisters to the base, and the base field is
    /// readonly.
    /// </summary>
    public override Z80InstructionShadowRegisters Shadow => (Z80InstructionShadowRegisters)base.Shadow;
}
