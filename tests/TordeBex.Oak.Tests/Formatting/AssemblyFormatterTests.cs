/*
 * Formats hand-built Z80 syntax nodes under configurations read from inline YAML or built as
 * objects, and compares the exact text. It covers opcode and register case, number base and
 * prefix, spacing, zero offsets, trailing comments, and the case of EQU.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Formatting;
using TordeBex.OakAsm.Formatting.Configuration;
using Xunit;
using static TordeBex.OakAsm.Z80.Z80Assembly;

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
        // OffsetLiteral(-31) prints as a subtraction of 31 ($1F) rather than as a signed number.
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

    [Fact]
    public void ASecondCommentAfterALineKeepsTheFirst()
    {
        var text = AssemblyFormatter.Default.Write([new Opcode("LD", new Register("A"), new Register("B")), new Comment("load A"), new Comment("from B")]);

        // The first comment shares the opcode's line after padding; the second starts a line of
        // its own after a blank one, with no space after the semicolon.
        Assert.Equal("    LD A, B    ; load A\n\n;from B\n", text);
    }

    [Theory]
    [InlineData("defaults: { case: lower }")]
    [InlineData("directives: { case: lower }")]
    public void EquTakesTheDirectivesCase(string yaml)
    {
        // Both the global default and the directives-only setting lower ORG and EQU, while the
        // label keeps its written case.
        var text = new AssemblyFormatter(FormattingConfiguration.Read(yaml)).Write([ORG(0x8000), Label("ERRNR"), EQU((ushort)0x5C3A)]);

        Assert.Equal("    org $8000\n\nERRNR: equ $5C3A\n", text);
    }
}
