using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Formatting;
using TordeBex.OakAsm.Formatting.Configuration;
using Xunit;

namespace TordeBex.Oak.Tests.Formatting;

public class AssemblyFormatterTests
{
    [Theory]
    [InlineData("", "LD (IX - $1F), A")]
    [InlineData("opcodes: { case: lower }", "ld (ix - $1F), a")]
    [InlineData("opcodes: { registers: { case: lower } }", "LD (ix - $1F), a")]
    [InlineData("defaults: { numbers: { base: decimal } }", "LD (IX - 31), A")]
    [InlineData("defaults: { numbers: { base: hexadecimalLowerCase, prefix: 0x } }", "LD (IX - 0x1f), A")]
    [InlineData("spacing: { aroundBinaryOperators: false, afterCommas: false, insideParentheses: true }", "LD ( IX-$1F ),A")]
    public void TextFollowsTheConfiguration(string yaml, string expected)
    {
        var opcode = new Opcode("LD", new ValueAt(new Register("IX"), new OffsetLiteral(-31)), new Register("A"));

        Assert.Equal(expected, new AssemblyFormatter(FormattingConfiguration.Read(yaml)).Write(opcode));
    }

    [Theory]
    [InlineData(false, "LD (IX), A")]
    [InlineData(true, "LD (IX + $00), A")]
    public void ZeroOffsetsShowAsConfigured(bool includeZeroOffsets, string expected)
    {
        var configuration = new FormattingConfiguration { Opcodes = new OpcodeConfiguration { Registers = new RegisterConfiguration { IncludeZeroOffsets = includeZeroOffsets } } };
        var opcode = new Opcode("LD", new ValueAt(new Register("IX"), new OffsetLiteral(0)), new Register("A"));

        Assert.Equal(expected, new AssemblyFormatter(configuration).Write(opcode));
    }
}
