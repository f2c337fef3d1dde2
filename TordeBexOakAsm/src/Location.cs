namespace TordeBex.OakAsm;

/// <summary>
/// A memory address; the default value is an unresolved location.
/// </summary>
public readonly record struct Location
{
    public Location(ushort address)
    {
        Address = address;
        IsResolved = true;
    }

    public ushort Address { get; }

    public bool IsResolved { get; }

    public static explicit operator ushort(Location location) => location.Address;

    /// <summary>
    /// Moves the location on by an offset, wrapping at the end of memory.
    /// </summary>
    public static Location operator +(Location location, int offset) => new((ushort)(location.Address + offset));
}
