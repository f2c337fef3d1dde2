using System.Text;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

/// <summary>
/// Writes an offset after its index register, as in (IX+$05), or as a relative jump, either as the signed offset or
/// as the absolute target address.
/// </summary>
internal sealed class OffsetLiteralListener : NumericLiteralListener<sbyte>
{
    /// <summary>
    /// Inside a ValueAt the offset follows its register with a sign rather than a comma.
    /// </summary>
    protected override void WriteArgumentSeparator(FormattingConfiguration configuration, NumericLiteral<sbyte> offset, StringBuilder assembly)
    {
        if (!InsideValueAt(offset))
        {
            base.WriteArgumentSeparator(configuration, offset, assembly);
        }
    }

    protected override void WriteNumber(StringBuilder assembly, FormattingConfiguration configuration, NumberFormat format, NumericLiteral<sbyte> offset)
    {
        // The magnitude is written as a byte, so -128 stays in range.
        var magnitude = (byte)Math.Abs((int)offset.Value);

        if (InsideValueAt(offset))
        {
            // A zero offset is left out, (IX), unless the configuration includes it.
            if (offset.Value == 0 && !configuration.Opcodes.Registers.IncludeZeroOffsets)
            {
                return;
            }

            var spacing = configuration.Spacing.AroundBinaryOperators ? " " : "";
            assembly.Append(spacing);
            assembly.Append(offset.Value < 0 ? '-' : '+');
            assembly.Append(spacing);
            assembly.Append(magnitude, format);
        }
        else if (configuration.Opcodes.RelativeJumpOffsetOffset == RelativeJumpOffsetFormat.Absolute && offset.Parent is Opcode { IsResolved: true, Location.IsResolved: true } opcode)
        {
            // The target counts from the address after the instruction, as the processor does. An opcode not yet
            // given its place keeps the relative form.
            assembly.Append((ushort)(opcode.Location + offset.Value + opcode.Definition.Length), format);
        }
        else
        {
            if (offset.Value < 0)
            {
                assembly.Append('-');

                if (configuration.Spacing.AfterUnaryOperators)
                {
                    assembly.Append(' ');
                }
            }

            assembly.Append(magnitude, format);
        }
    }
}
