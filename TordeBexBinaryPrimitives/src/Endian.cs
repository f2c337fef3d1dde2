namespace TordeBex.BinaryPrimitives;

/// <summary>
/// Byte order of a multi-byte value; the default is little-endian, the Z80's own order.
/// </summary>
public enum Endian
{
    Little,
    Big
}
