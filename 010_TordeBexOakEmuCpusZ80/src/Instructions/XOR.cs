using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class XOR : Logical
{
    /// <summary>
    /// Passes H, X and Y defaults of 0x00, unlike logical operations that set H.
    /// </summary>
    public XOR() : base(defaultHXY: 0x00)
    {
        // OK
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override byte Perform(byte x, byte y) => (byte)(x ^ y);
}
