/*
 * Turns each bare identifier into a typed operand node, chosen by the parameter it fills. An
 * identifier directly under an Opcode uses that opcode's matching parameter, while one inside a
 * ValueAt uses the parameter that the ValueAt itself occupies. Replacements keep the identifier's
 * source position. Conditions and registers are upper-cased, but reference names keep their case.
 */
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Parsing;

namespace TordeBex.OakAsm.Ast.Resolution;

internal sealed class IdentifierReplacer : ArgumentReplacer<Identifier>
{
    protected override OakAsmNode? Replace(AssembleContext context, Identifier identifier)
    {
        // Identifiers under any other parent get an error and yield null.
        return identifier.Parent switch
        {
            Opcode => ReplaceOpcodeArgument(identifier),
            ValueAt => ReplaceValueAtArgument(identifier),
            _ => AddErrorAndReturnNull(identifier, "Unexpected identifier."),
        };
    }

    private static OakAsmNode? AddErrorAndReturnNull(OakAsmNode node, string message)
    {
        node.AddError(message);
        return null;
    }

    private static OakAsmNode? ReplaceOpcodeArgument(Identifier identifier)
    {
        // No parameter found means null, the same result as a parameter type with no matching
        // case.
        if (!TryGetParameter(identifier, out var parameter))
        {
            return null;
        }

        // The parameter type picks the node. An identifier "hl" filling a Register parameter
        // becomes Register "HL", and "loop" filling a Word parameter becomes WordReference "loop".
        return parameter.Type switch
        {
            ParameterType.Byte => new ByteReference(identifier.Name) { SourcePosition = identifier.SourcePosition },
            ParameterType.Condition => new Condition(identifier.Name.ToUpperInvariant()) { SourcePosition = identifier.SourcePosition },
            ParameterType.Offset => new OffsetReference(identifier.Name) { SourcePosition = identifier.SourcePosition },
            ParameterType.Register => new Register(identifier.Name.ToUpperInvariant()) { SourcePosition = identifier.SourcePosition },
            ParameterType.Word => new WordReference(identifier.Name) { SourcePosition = identifier.SourcePosition },
            _ => null,
        };
    }

    private static OakAsmNode? ReplaceValueAtArgument(Identifier identifier)
    {
        // The ValueAt, not the identifier, is passed in. The ValueAt's index among the opcode's
        // children therefore selects the parameter.
        if (!TryGetParameter(identifier.Parent!, out var parameter))
        {
            return null;
        }

        // Port parameters become byte references and plain ValueAt parameters become word
        // references. The register-based forms all become upper-cased Register nodes.
        return parameter.Type switch
        {
            ParameterType.Port => new ByteReference(identifier.Name) { SourcePosition = identifier.SourcePosition },
            ParameterType.PortInRegister => new Register(identifier.Name.ToUpperInvariant()) { SourcePosition = identifier.SourcePosition },
            ParameterType.ValueAt => new WordReference(identifier.Name) { SourcePosition = identifier.SourcePosition },
            ParameterType.ValueAtRegister => new Register(identifier.Name.ToUpperInvariant()) { SourcePosition = identifier.SourcePosition },
            ParameterType.ValueAtRegisterWithOffset => new Register(identifier.Name.ToUpperInvariant()) { SourcePosition = identifier.SourcePosition },
            _ => null
        };
    }
}
