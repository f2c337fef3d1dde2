using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

/// <summary>
/// Extension methods for <see cref="IOpcodeReader"/>.
/// </summary>
public static class OpcodeReaderExtensions
{
    /// <summary>
    /// Reads an opcode from a byte array.
    /// </summary>
    /// <remarks>
    /// This is a convenience method only; it may not be performant as a new <see cref="ReadOnlySequence"/> is allocated.
    /// </remarks>
    /// <param name="reader">The reader.</param>
    /// <param name="bytes">The bytes containing the data to read the opcode from.</param>
    /// <returns>The read opcode. If not enough data is available in the byte array to read an opcode then an exception is thrown.</returns>
    /// <exception cref="InvalidOperationException">If not enough data is available in the byte array to read an opcode an exception is thrown.</exception>
    public static Opcode Read(this IOpcodeReader reader, byte[] bytes) => reader.Read(new ReadOnlySequence<byte>(bytes));
    
    /// <summary>
    /// Attempts to read an opcode from a byte array.
    /// </summary>
    /// <remarks>
    /// This is a convenience method only; it may not be performant as a new <see cref="ReadOnlySequence"/> is allocated.
    /// </remarks>
    /// <param name="reader">The reader.</param>
    /// <param name="bytes">The bytes containing the data to read the opcode from.</param>
    /// <param name="opcode">
    /// If <c>true</c> is returned then this will contain the read opcode, otherwise <c>null</c>.
    /// </param>
    /// <returns>
    /// <c>true</c> if an opcode could be read from the byte array, otherwise <c>false</c> indicating that another
    /// byte was required.
    /// </returns>
    public static bool TryRead(this IOpcodeReader reader, byte[] bytes, [MaybeNullWhen(false)] out Opcode opcode) => reader.TryRead(new ReadOnlySequence<byte>(bytes), out opcode);

    /// <summary>
    /// Reads an opcode from a sequence of bytes.
    /// </summary>
    /// <exception cref="InvalidOperationException">If not enough data is available in the sequence to read an opcode.</exception>
    public static Opcode Read(this IOpcodeReader reader, ReadOnlySequence<byte> bytes) => reader.Read(new SequenceMemoryReader(bytes));

    /// <summary>
    /// Attempts to read an opcode from a sequence of bytes.
    /// </summary>
    public static bool TryRead(this IOpcodeReader reader, ReadOnlySequence<byte> bytes, [MaybeNullWhen(false)] out Opcode opcode) => reader.TryRead(new SequenceMemoryReader(bytes), out opcode);
}
