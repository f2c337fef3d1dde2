using System;

namespace TordeBex.OakAsm.Ast.Literals;

/// <summary>
/// Represents a bit in an opcode.
/// </summary>
public sealed class BitLiteral : NumericLiteral<byte>
{
    /// <summary>
    /// Creates a new <see cref="BitLiteral"/>.
    /// </summary>
    /// <param name="value">The value of the bit.</param>
    /// <exception cref="ArgumentOutOfRangeException">If the value is not in the correct range.</exception>
    internal BitLiteral(byte value) : base(NodeType.BitLiteral, value)
    {
        // Bit numbers address one of the eight bits in a byte, so 0 through 7 is the whole valid
        // range and 8 is rejected.
        if (value > 7)
        {
            // The rejected value travels with the exception so the caller can report it.
            throw new ArgumentOutOfRangeException(nameof(value), value,"Value should be in the range 0 -> 7.");
        }
    }
}
