/*
 * Turns a matched opcode definition and its raw instruction bytes into an Opcode syntax node.
 * BuildOpcode attaches the definition, then adds one child per definition parameter, in the
 * definition's order. ReadParameter makes each child either from the bytes at the parameter's
 * template offset or from the parameter's own name or constant.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;

namespace TordeBex.OakAsm.Disassembly.OpcodeReader;

internal static class OpcodeBuilder
{
    internal static TordeBex.OakAsm.Ast.Opcode BuildOpcode(OpcodeDefinition definition, scoped ReadOnlySpan<byte> bytesRead)
    {
        var opcode = new TordeBex.OakAsm.Ast.Opcode(definition.Name, Array.Empty<OakAsmNode>())
        {
            Definition = definition
        };
            
        foreach (var parameter in definition.Parameters)
        {
            opcode.Children.Add(ReadParameter(bytesRead, parameter, parameter.TemplateOffset));
        }

        return opcode;
    }
    
    /// <summary>
    /// Byte-carrying types read bytesRead at position, and words also read position + 1, combining
    /// the pair as the parameter's Endian says. Offset reinterprets the byte as signed, so 0xFE
    /// gives -2. Bit, ConstantByte, Condition, Register, PortInRegister and ValueAtRegister read no
    /// bytes. A null position or constant makes the Value access throw InvalidOperationException,
    /// and an unlisted type throws NotSupportedException.
    /// </summary>
    private static OakAsmNode ReadParameter(scoped ReadOnlySpan<byte> memory, Parameter parameter, int? position)
    {
        return parameter.Type switch
        {
            ParameterType.Bit => new BitLiteral(parameter.Constant!.Value),
            ParameterType.Byte => new ByteLiteral(memory[position!.Value]),
            ParameterType.Condition => new Condition(parameter.Name),
            ParameterType.ConstantByte => new ByteLiteral(parameter.Constant!.Value),
            ParameterType.Offset => new OffsetLiteral((sbyte) memory[position!.Value]),
            ParameterType.Port => new Port(new ByteLiteral(memory[position!.Value])),
            ParameterType.PortInRegister => new Port(new Register(parameter.Name)), // Could be constant here instead of 'C', but odd to encode C like this.
            ParameterType.Register => new Register(parameter.Name),
            ParameterType.ValueAt => new ValueAt(new WordLiteral(parameter.Endian!.Value.ToUInt16(memory[position!.Value], memory[position!.Value + 1]))),
            ParameterType.ValueAtRegister => new ValueAt(new Register(parameter.Name)),
            ParameterType.ValueAtRegisterWithOffset => new ValueAt(new Register(parameter.Name), new OffsetLiteral((sbyte) memory[position!.Value])),
            ParameterType.Word => new WordLiteral(parameter.Endian!.Value.ToUInt16(memory[position!.Value], memory[position!.Value + 1])),
            _ => throw new NotSupportedException($"The {nameof(ParameterType)} {parameter.Type} is not supported.")
        };
    }
}
