/*
 * Checks the assembler's output against a two-entry opcode table: the bytes in each region, errors
 * tied to nodes, label scope and the reach of relative jumps. Each test builds a Source through
 * Assemble, and Bytes flattens the regions into address and byte pairs for comparison.
 */
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.IO;
using TordeBex.OakAsm.Parsing;
using TordeBex.OakAsm.Z80;
using Xunit;
using static TordeBex.OakAsm.Z80.Z80Assembly;

namespace TordeBex.Oak.Tests.Asm;

public class AssemblerTests
{
    /// <summary>
    /// JP nn and JR e only, so these tests do not wait for the full opcode table.
    /// </summary>
    private static readonly Assembler Assembler = new(
    [
        new OpcodeDefinition("JP", 0, [0xC3, null, null], [], 10, null, [new Parameter(ParameterType.Word, null, 1, null, Endian.Little)]),
        new OpcodeDefinition("JR", 1, [0x18, null], [], 12, null, [new Parameter(ParameterType.Offset, null, 1, null, null)])
    ]);

    private static Output Assemble(params OakAsmNode[] nodes) => Assembler.Assemble(new Source(nodes));

    private static (ushort Address, byte[] Bytes)[] Bytes(Output output) =>
        output.Regions.Select(region => (region.Location.Address, region.ToArray())).ToArray();

    [Fact]
    public void DirectivesAndLabelsAssembleToTheirAddresses()
    {
        // The trace: DEFB writes 1, then 41h 42h for "AB", then 34h 12h, so a value wider than a
        // byte takes two little-endian bytes. EQU gives K the value 4000h without emitting bytes,
        // the second ORG opens a new region, and END sets the entry point.
        var output = Assemble(ORG(0x8000), Label("start"), DEFB(1, "AB", 0x1234), DEFW(0x5678, 0x9ABC),
                              Label("K"), EQU(0x4000),
                              ORG(0x9000), DEFB(2), JP("start"), JP("K"), END(0x8000));

        Assert.Empty(output.Errors);
        Assert.Equal([(0x8000, [1, 0x41, 0x42, 0x34, 0x12, 0x78, 0x56, 0xBC, 0x9A]), (0x9000, [2, 0xC3, 0x00, 0x80, 0xC3, 0x00, 0x40])], Bytes(output));
        Assert.Equal(new Location(0x8000), output.EntryPoint);
    }

    [Fact]
    public void ParsedCommandsAssembleLikeTheirDslForm()
    {
        var output = Assemble(new Command("org", new NumberLiteral(0x8000)), Label("start"),
                              new Command("defb", new NumberLiteral(1)), new Command("jp", new Identifier("start")));

        Assert.Empty(output.Errors);
        Assert.Equal([(0x8000, [1, 0xC3, 0x00, 0x80])], Bytes(output));
    }

    [Fact]
    public void AnUndefinedLabelIsAnErrorOnItsReference()
    {
        var jump = JP("nowhere");

        var output = Assemble(ORG(0x8000), jump);

        var (node, error) = Assert.Single(output.Errors);
        // The error is tied to the label reference inside JP, not to JP itself, and a program with
        // an error leaves no regions.
        Assert.Same(jump.Children.First, node);
        Assert.Equal("Could not find a label named \"nowhere\" in the current scope.", error.Text);
        Assert.Empty(output.Regions);
    }

    [Fact]
    public void LocalLabelsAreMatchedByExactName()
    {
        // JR .a at 8001h ends at 8003h, so the jump back to 8000h is -3, FDh. JR .A at 8003h ends
        // at 8005h, so the jump back to 8001h is -4, FCh.
        var output = Assemble(ORG(0x8000), Label("main"), Label(".a"), DEFB(0), Label(".A"), JR(".a"), JR(".A"));
        var wrongCase = Assemble(ORG(0x8000), Label("main"), Label(".loop"), JR(".LOOP"));

        Assert.Empty(output.Errors);
        Assert.Equal([(0x8000, [0, 0x18, 0xFD, 0x18, 0xFC])], Bytes(output));
        Assert.Equal("Could not find a label named \".LOOP\" in the current scope.", Assert.Single(wrongCase.Errors).Error.Text);
    }

    [Theory]
    [InlineData(-128, 0x80)]
    [InlineData(128, null)]
    public void RelativeJumpsReachFromMinus128ToPlus127(int distance, int? offsetByte)
    {
        // For 128 the padding is 128 bytes: JR at 0 ends at 2, so the target at 130 needs an
        // offset of +128, out of range. For -128 the padding is 126 bytes: JR at 126 ends at 128,
        // so the jump back to 0 is -128, 80h.
        var padding = DEFB(new string(' ', Math.Max(distance, -distance - 2)));
        OakAsmNode[] program = distance >= 0
            ? [ORG(0), JR("target"), padding, Label("target")]
            : [ORG(0), Label("target"), padding, JR("target")];

        if (offsetByte is null)
        {
            // An out-of-range offset throws rather than entering Errors.
            Assert.Throws<InvalidOperationException>(() => Assemble(program));
            return;
        }

        var bytes = Assert.Single(Assemble(program).Regions).ToArray();
        Assert.Equal(offsetByte, distance >= 0 ? bytes[1] : bytes[^1]);
    }

    [Fact]
    public void AWordReferenceToAByteEquReadsTheByte()
    {
        // K is defined after its use, and its byte value 5 is written as the word 05h 00h.
        var output = Assemble(ORG(0x8000), JP("K"), Label("K"), EQU(5));

        Assert.Equal([(0x8000, [0xC3, 0x05, 0x00])], Bytes(output));
    }

    [Fact]
    public void AnUnknownOpcodeWithAnIndexRegisterIsAnError()
    {
        // RES is not in the two-entry table, so this checks the error's wording with an IX operand
        // present.
        var output = Assemble(ORG(0), new Opcode("RES", new BitLiteral(2), new ValueAt(new RegisterIX())));

        Assert.Equal("The opcode RES does not exist.", Assert.Single(output.Errors).Error.Text);
    }
}
