namespace TordeBex.BinaryPrimitives;

/// <summary>
/// Carry and overflow tests of an addition or subtraction, from its result and its two operands; a carry
/// in is seen through the result.
/// </summary>
public static class ArithmeticExtensions
{
    /// <summary>
    /// Signed overflow: both operands have the same sign and the result has the other.
    /// </summary>
    public static bool DidAdditionOverflow(this byte result, byte left, byte right) => ((left ^ result) & (right ^ result) & 0x80) != 0;

    public static bool DidAdditionOverflow(this ushort result, ushort left, ushort right) => ((left ^ result) & (right ^ result) & 0x8000) != 0;

    /// <summary>
    /// Carry out of bit 3.
    /// </summary>
    public static bool DidAdditionHalfCarry(this byte result, byte left, byte right) => ((left ^ right ^ result) & 0x10) != 0;

    /// <summary>
    /// Carry out of bit 11.
    /// </summary>
    public static bool DidAdditionHalfCarry(this ushort result, ushort left, ushort right) => ((left ^ right ^ result) & 0x1000) != 0;

    /// <summary>
    /// Signed overflow: the operands have different signs and the result has the sign of the right one.
    /// </summary>
    public static bool DidSubtractionOverflow(this byte result, byte left, byte right) => ((left ^ right) & (left ^ result) & 0x80) != 0;

    public static bool DidSubtractionOverflow(this ushort result, ushort left, ushort right) => ((left ^ right) & (left ^ result) & 0x8000) != 0;

    /// <summary>
    /// Borrow into bit 3.
    /// </summary>
    public static bool DidSubtractionHalfBorrow(this byte result, byte left, byte right) => ((left ^ right ^ result) & 0x10) != 0;

    /// <summary>
    /// Borrow into bit 11.
    /// </summary>
    public static bool DidSubtractionHalfBorrow(this ushort result, ushort left, ushort right) => ((left ^ right ^ result) & 0x1000) != 0;
}
