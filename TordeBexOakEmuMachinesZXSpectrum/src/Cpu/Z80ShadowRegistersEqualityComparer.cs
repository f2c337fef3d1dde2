/*
 * Compares shadow register sets by value over the four alternate pairs. The hash is built from
 * those same pairs, so it matches equality.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

public sealed class Z80ShadowRegistersEqualityComparer : IEqualityComparer<Z80ShadowRegisters>
{
    public static Z80ShadowRegistersEqualityComparer Instance { get; } = new();

    private Z80ShadowRegistersEqualityComparer()
    {
    }

    public bool Equals(Z80ShadowRegisters? x, Z80ShadowRegisters? y)
    {
        // Also covers both being null.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        return x.AF == y.AF &&
               x.BC == y.BC &&
               x.DE == y.DE &&
               x.HL == y.HL;
    }

    public int GetHashCode(Z80ShadowRegisters obj)
    {
        var hashCode = new HashCode();
        hashCode.Add(obj.AF);
        hashCode.Add(obj.BC);
        hashCode.Add(obj.DE);
        hashCode.Add(obj.HL);
        return hashCode.ToHashCode();
    }
}
