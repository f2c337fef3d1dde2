using TordeBex.OakAsm.Ast;

namespace TordeBex.OakAsm.Z80;

public static partial class Z80Assembly
{
    private static Opcode RES(params OakAsmNode[] operands) => new("RES", operands);

    /// <summary>
    /// Takes the one operand written in brackets, such as <c>[HL]</c>.
    /// </summary>
    private static T GetValueFromSpan<T>(this ReadOnlySpan<T> span, string parameterName)
    {
        if (span.Length != 1)
        {
            throw new ArgumentException("Exactly one value is expected.", parameterName);
        }

        return span[0];
    }
}
