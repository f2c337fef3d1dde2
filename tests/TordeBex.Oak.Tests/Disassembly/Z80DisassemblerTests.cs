/*
 * Disassembles a fixed byte program from entry address 0 and checks the resulting source tree.
 * Labels appear only at branch and call targets, bytes never reached or cut off by the end become
 * DEFB data, and the tree formats to exact text and reassembles to the original bytes. A theory
 * shows how known labels, jump following and an excluded lower range change the output.
 */
using TordeBex.OakAsm;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Disassembly;
using TordeBex.OakAsm.Disassembly.Z80;
using TordeBex.OakAsm.Formatting;
using TordeBex.OakAsm.Formatting.Configuration;
using TordeBex.OakAsm.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.Disassembly;

public class Z80DisassemblerTests
{
    /// <summary>
    /// A loop over an indexed read with a call, a relative jump over a stray byte, and data after the last RET.
    /// </summary>
    private static readonly byte[] Program =
    [
        0x06, 0x05,             // 0000 LD B,5
        0xDD, 0x21, 0x14, 0x00, // 0002 LD IX,0014h
        0xDD, 0x7E, 0x01,       // 0006 LD A,(IX+1)
        0xCD, 0x12, 0x00,       // 0009 CALL 0012h
        0x10, 0xF8,             // 000C DJNZ 0006h
        0x18, 0x01,             // 000E JR 0011h
        0xFF,                   // 0010 (never reached)
        0xC9,                   // 0011 RET
        0x3C,                   // 0012 INC A
        0xC9,                   // 0013 RET
        0x11, 0x22, 0x33        // 0014 data
    ];

    [Fact]
    public void BytesDisassembleIntoLabelledSourceThatFormatsAndAssemblesBack()
    {
        var source = Z80Disassembler.Instance.Disassemble(new DisassemblerOptions(), "program", Program, [0]);

        var call = source.Descendents.OfType<Opcode>().Single(opcode => opcode.Name == "CALL");
        // The CALL operand must point at the very Label node placed at 0012h, not at a separate
        // label that happens to share its name.
        Assert.Same(source.Children.OfType<Label>().Single(label => label.Name == "L0012"), Assert.IsType<WordReference>(call.Children.Single()).Label);
        // DJNZ and JR keep raw relative offsets: DJNZ at 000Ch ends at 000Eh, and -8 lands on
        // 0006h; JR ends at 0010h, and +1 lands on 0011h. Both targets still receive labels, and
        // the skipped byte at 0010h stays data.
        Assert.Equal("""
                         ORG $0000
                         LD B, $05
                         LD IX, $0014

                     L0006: LD A, (IX + $01)
                         CALL L0012
                         DJNZ -$08
                         JR $01

                         DEFB $FF

                     L0011: RET

                     L0012: INC A
                         RET

                         DEFB $11, $22, $33

                     """, AssemblyFormatter.Default.Write(source));
        // With IncludeLocation, the Fuse style prefixes each line with its address and shows the
        // relative jump by its target address.
        Assert.Contains("0x000E:     JR 0011", new AssemblyFormatter(FormattingConfiguration.Fuse with { IncludeLocation = true }).Write(source));

        var output = new Assembler(Z80Assembly.OpcodeDefinitions).Assemble(source);
        Assert.Empty(output.Errors);
        // Reassembling must give back the original bytes, including the DEFB runs, so the
        // disassembly loses nothing.
        Assert.Equal(Program, output.Regions.Single());
    }

    [Fact]
    public void InstructionCutOffByTheEndIsData()
    {
        var source = Z80Disassembler.Instance.Disassemble(new DisassemblerOptions(), "program", new byte[] { 0x00, 0xC3, 0x00 }, [0]);

        // C3h opens a three-byte JP, but only two bytes remain, so both are written as data rather
        // than as a partial instruction.
        Assert.Equal("    ORG $0000\n    NOP\n\n    DEFB $C3, $00\n", AssemblyFormatter.Default.Write(source));
    }

    /// <summary>
    /// Row one: known labels replace generated names, and 4000h, outside the program, becomes an
    /// EQU. Row two: without following jumps, the bytes from 0010h stay data. Row three: excluding
    /// before 0006h starts the output with ORG $0006.
    /// </summary>
    [Theory]
    [InlineData(true, null, "CALL sub", "screen: EQU $4000")]
    [InlineData(false, null, "CALL sub", "DEFB $FF, $C9")]
    [InlineData(true, (ushort)0x0006, "ORG $0006", "L0006: LD A, (IX + $01)")]
    public void OptionsShapeTheSource(bool followJumps, ushort? excludeBefore, string expectedLine, string otherExpectedLine)
    {
        var options = new DisassemblerOptions { FollowJumps = followJumps, ExcludeBefore = excludeBefore };
        options.KnownLabels[0x0012] = "sub";
        options.KnownLabels[0x4000] = "screen";

        // excludeBefore is passed as a second entry address so decoding can start past the
        // excluded bytes; when it is null, 0 is simply repeated.
        var lines = AssemblyFormatter.Default.Write(Z80Disassembler.Instance.Disassemble(options, "program", Program, [0, excludeBefore ?? 0])).Split('\n');

        Assert.Contains(lines, line => line.Trim() == expectedLine);
        Assert.Contains(lines, line => line.Trim() == otherExpectedLine);
    }
}
