using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class XOR : Logical
{
    /// <summary>
    /// Passes C, H and N defaults of 0x00, unlike AND, which sets H.
    /// </summary>
    public XOR() : base(chn: 0x00)
    {
        // OK
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override byte Perform(byte x, byte y) => (byte)(x ^ y);
}
