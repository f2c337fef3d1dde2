/*
 * Turns an untyped number literal into a byte, word, signed offset or bit literal, choosing the
 * kind from the node that contains it: a directive, an opcode or a ValueAt. Each conversion
 * range-checks the value and copies the source position onto the new node. On failure it adds an
 * error to the original literal and returns null. Null is also returned without an error when the
 * directive or parameter type has no conversion here, or when TryGetParameter fails.
 */
using System;
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Parsing;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class NumberLiteralReplacer : ArgumentReplacer<NumberLiteral>
{
    /// <summary>
    /// Only these three parent kinds are expected, and any other parent gets an error. The
    /// directive arm binds the directive so that its kind can be examined.
    /// </summary>
    protected override OakAsmNode? Replace(AssembleContext context, NumberLiteral numberLiteral) =>
        numberLiteral.Parent switch
        {
            Directive directive   => ReplaceDirectiveArgument(numberLiteral, directive),
            Opcode               => ReplaceOpcodeArgument(numberLiteral),
            ValueAt              => ReplaceValueAtParameter(numberLiteral),
            _                    => ErrorIfParentUnhandled(numberLiteral),
        };

    private static OakAsmNode? ErrorIfParentUnhandled(NumberLiteral numberLiteral)
    {
        numberLiteral.AddError("Unexpected numberLiteral.");
        return null;
    }

    /// <summary>
    /// Directives not listed return null with no error. Example: Equ 200 becomes a ByteLiteral and
    /// Equ 1000 a WordLiteral.
    /// </summary>
    private static OakAsmNode? ReplaceDirectiveArgument(NumberLiteral numberLiteral, Directive directive) =>
        directive switch
        {
            DefB => ConvertToByteLiteralOrError(numberLiteral),             // Assume defb will be used for data bytes.
            DefW => ConvertToWordLiteralOrError(numberLiteral),
            End  => ConvertToWordLiteralOrError(numberLiteral),             // End must point to a memory address.
            Equ  => ConvertToWordOrByteLiteralOrError(numberLiteral),           // Equ could be anything.
            Org  => ConvertToWordLiteralOrError(numberLiteral),
            _    => null
        };

    private static OakAsmNode? ReplaceOpcodeArgument(NumberLiteral numberLiteral)
    {
        // The parameter is looked up for the literal itself, as a direct argument of the opcode.
        if (!TryGetParameter(numberLiteral, out var parameter))
        {
            return null;
        }

        // Byte and ConstantByte share the 0..255 check, and parameter types not listed return null
        // without an error.
        return parameter.Type switch
             {
                 ParameterType.Bit => ConvertToBitLiteralOrError(numberLiteral),
                 ParameterType.Byte => ConvertToByteLiteralOrError(numberLiteral),
                 ParameterType.ConstantByte => ConvertToByteLiteralOrError(numberLiteral),
                 ParameterType.Offset => ConvertToOffsetLiteralOrError(numberLiteral),
                 ParameterType.Word => ConvertToWordLiteralOrError(numberLiteral),
                 _ => null,
             };
    }

    private static OakAsmNode? ReplaceValueAtParameter(NumberLiteral numberLiteral)
    {
        // The literal sits inside a ValueAt, so the parameter is looked up for that parent node
        // rather than for the literal.
        if (!TryGetParameter(numberLiteral.Parent, out var parameter))
        {
            return null;
        }

        // A ValueAt with a register offset takes a signed offset: -3 becomes OffsetLiteral(-3) and
        // 200 is an error. A port number must fit a byte.
        return parameter.Type switch
             {
                 ParameterType.Port => ConvertToByteLiteralOrError(numberLiteral),
                 ParameterType.ValueAt => ConvertToWordLiteralOrError(numberLiteral),
                 ParameterType.ValueAtRegister => ConvertToWordLiteralOrError(numberLiteral),
                 ParameterType.ValueAtRegisterWithOffset => ConvertToOffsetLiteralOrError(numberLiteral),
                 _ => null,
             };
    }

    private static bool TryConvertToWordLiteral(NumberLiteral numberLiteral, out WordLiteral? wordLiteral)
    {
        var value = numberLiteral.Value;
        // Accepts 0..65535, so -1 and 65536 both fail, and the cast that follows keeps the value
        // because it has just been checked.
        if (value is >= ushort.MinValue and <= ushort.MaxValue)
        {
            wordLiteral = new WordLiteral((ushort)numberLiteral.Value)
            {
                SourcePosition = numberLiteral.SourcePosition
            };
            return true;
        }

        wordLiteral = null;
        return false;
    }

    /// <summary>
    /// The Try methods add no error, which lets ConvertToWordOrByteLiteralOrError attempt several
    /// sizes; errors are attached only by the OrError wrappers.
    /// </summary>
    private static WordLiteral? ConvertToWordLiteralOrError(NumberLiteral numberLiteral)
    {
        if (TryConvertToWordLiteral(numberLiteral, out var wordLiteral))
        {
            return wordLiteral;
        }

        numberLiteral.AddError($"Expected a word; number is not in the range {ushort.MinValue} -> {ushort.MaxValue}.");
        return null;
    }

    private static bool TryConvertToByteLiteral(NumberLiteral numberLiteral, out ByteLiteral? byteLiteral)
    {
        var value = numberLiteral.Value;
        // Accepts 0..255 only, so negative values are rejected here even though an offset would
        // allow them.
        if (value is >= byte.MinValue and <= byte.MaxValue)
        {
            byteLiteral = new ByteLiteral((byte)numberLiteral.Value)
            {
                SourcePosition = numberLiteral.SourcePosition
            };
            return true;
        }

        byteLiteral = null;
        return false;
    }

    private static ByteLiteral? ConvertToByteLiteralOrError(NumberLiteral numberLiteral)
    {
        if (TryConvertToByteLiteral(numberLiteral, out var byteLiteral))
        {
            return byteLiteral;
        }

        numberLiteral.AddError($"Expected a byte; number is not in the range {byte.MinValue} -> {byte.MaxValue}.");
        return null;
    }

    private static OffsetLiteral? ConvertToOffsetLiteralOrError(NumberLiteral numberLiteral)
    {
        var value = numberLiteral.Value;
        // Signed range -128..127: 127 is accepted and 128 fails.
        if (value is >= sbyte.MinValue and <= sbyte.MaxValue)
        {
            return new OffsetLiteral((sbyte)numberLiteral.Value)
            {
                SourcePosition = numberLiteral.SourcePosition
            };
        }

        numberLiteral.AddError($"Expected an offset; number is not in the range {sbyte.MinValue} -> {sbyte.MaxValue}.");
        return null;
    }

    private static BitLiteral? ConvertToBitLiteralOrError(NumberLiteral numberLiteral)
    {
        var value = numberLiteral.Value;
        // Only 0..7 pass; 8 or -1 records an error.
        if (value is >= 0 and <= 7)
        {
            return new BitLiteral((byte)numberLiteral.Value)
            {
                SourcePosition = numberLiteral.SourcePosition
            };
        }

        numberLiteral.AddError("Expected a bit; number is not in the range 0 -> 7.");
        return null;
    }

    private static OakAsmNode? ConvertToWordOrByteLiteralOrError(NumberLiteral numberLiteral)
    {
        // Byte is tried first, so the smallest fitting size wins: 255 gives a ByteLiteral and 256
        // a WordLiteral.
        if (TryConvertToByteLiteral(numberLiteral, out var byteLiteral))
        {
            return byteLiteral;
        }

        if (TryConvertToWordLiteral(numberLiteral, out var wordLiteral))
        {
            return wordLiteral;
        }
        
        // The message gives only the word range because every byte value also lies in it; values
        // such as -1 or 65536 reach here.
        numberLiteral.AddError($"Expected a byte or a word; number is not in the range {ushort.MinValue} -> {ushort.MaxValue}.");
        return null;
    }
}
