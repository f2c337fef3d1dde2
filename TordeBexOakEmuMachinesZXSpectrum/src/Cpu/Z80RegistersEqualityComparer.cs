/*
 * Compares register sets by value through their pairs, special registers and shadow set, using the
 * shadow comparer for the alternates.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;

public sealed class Z80RegistersEqualityComparer : IEqualityComparer<Z80Registers>
{
    public static Z80RegistersEqualityComparer Instance { get; } = new();

    private Z80RegistersEqualityComparer()
    {
    }

    public bool Equals(Z80Registers? x, Z80Registers? y)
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

        // Only pairs are compared. The byte halves come from them, so they are covered too.
        return x.AF == y.AF &&
               x.BC == y.BC &&
               x.DE == y.DE &&
               x.HL == y.HL &&
               x.IX == y.IX &&
               x.IY == y.IY &&
               x.SP == y.SP &&
               x.PC == y.PC &&
               x.WZ == y.WZ &&
               x.I == y.I &&
               x.R == y.R &&
               x.Q == y.Q &&
               Z80ShadowRegistersEqualityComparer.Instance.Equals(x.Shadow, y.Shadow);
    }

    /// <summary>
    /// Hashes exactly the fields Equals compares, so equal sets always hash the same.
    /// </summary>
    public int GetHashCode(Z80Registers obj)
    {
        var hashCode = new HashCode();
        hashCode.Add(obj.AF);
        hashCode.Add(obj.BC);
        hashCode.Add(obj.DE);
        hashCode.Add(obj.HL);
        hashCode.Add(obj.IX);
        hashCode.Add(obj.IY);
        hashCode.Add(obj.SP);
        hashCode.Add(obj.PC);
        hashCode.Add(obj.WZ);
        hashCode.Add(obj.I);
        hashCode.Add(obj.R);
        hashCode.Add(obj.Q);
        hashCode.Add(Z80ShadowRegistersEqualityComparer.Instance.GetHashCode(obj.Shadow));
        return hashCode.ToHashCode();
    }
}
