/*
 * Checks the Z80 opcode table that the assembler, the disassembler's lookup and the emulator
 * share. Programs are built either with the Z80Assembly DSL methods or from text that Parse and
 * Operand turn into Command, ValueAt, NumberLiteral and Identifier nodes. Assemble places each
 * program after ORG 8000h, and Hex compares the single output region against the expected bytes.
 * Other tests read byte forms back through OpcodeInstructionLookup, check the two timing fields,
 * require Key values to run densely from zero, and compare definition names with the emulator's
 * instruction classes.
 */
using System.Reflection;
using TordeBex.OakAsm;
using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Disassembly;
using TordeBex.OakAsm.Disassembly.OpcodeReader;
using TordeBex.OakAsm.IO;
using TordeBex.OakAsm.Parsing;
using TordeBex.OakAsm.Z80;
using TordeBex.OakEmu.Cpus.Z80.Instructions;
using Xunit;
using static TordeBex.OakAsm.Z80.Z80Assembly;

namespace TordeBex.Oak.Tests.Asm.Opcodes;

public class OpcodeTableTests
{
    /// <summary>
    /// One assembler is built from OpcodeDefinitions and shared by every test, so each test
    /// exercises the same table.
    /// </summary>
    private static readonly Assembler Assembler = new(OpcodeDefinitions);

    /// <summary>
    /// Every program starts at 8000h, so absolute targets appear little-endian in the expected
    /// bytes: JP start gives C3 00 80.
    /// </summary>
    private static Output Assemble(params OakAsmNode[] nodes) => Assembler.Assemble(new Source([ORG(0x8000), .. nodes]));

    private static string Hex(Output output)
    {
        // Errors are asserted empty before the bytes are read, so a failed assembly shows its
        // errors instead of a bare Single() failure.
        Assert.Empty(output.Errors);
        // Single() requires exactly one emitted region, which the ORG followed by contiguous code
        // gives.
        return Convert.ToHexString(output.Regions.Single().ToArray());
    }

    /// <summary>
    /// A program in the parsed form: instructions and "name:" labels separated by ';', operands as
    /// a parser would give them (numbers in decimal or with an h suffix).
    /// </summary>
    private static string AssembleParsed(string program) =>
        Hex(Assemble(program.Split(';', StringSplitOptions.TrimEntries)
                            .Select(line => line.EndsWith(':') ? Label(line[..^1]) : Parse(line))
                            .ToArray()));

    private static OakAsmNode Parse(string instruction)
    {
        // Splitting at the first space only keeps "A,(IX+3)" whole for the comma split, and an
        // instruction with no space, such as RET, gets no operands.
        var parts = instruction.Split(' ', 2);
        return new Command(parts[0], parts.Length > 1 ? parts[1].Split(',').Select(Operand).ToArray() : []);
    }

    /// <summary>
    /// A parenthesised operand becomes a ValueAt of its '+'-separated parts, with "-" first
    /// rewritten to "+-" so "(IY-2)" gives IY and -2. Text starting with a digit or '-' is a
    /// number: "0FEh" is hex 254, which is why hex values need a leading 0 ("FEh" would be an
    /// Identifier). Anything else, including registers, conditions and labels, is an Identifier.
    /// </summary>
    private static OakAsmNode Operand(string text) => text switch
    {
        ['(', .. var inner, ')'] => new ValueAt(inner.Replace("-", "+-").Split('+').Select(Operand).ToArray()),
        [>= '0' and <= '9' or '-', ..] => new NumberLiteral(text.EndsWith('h') ? Convert.ToInt32(text[..^1], 16) : int.Parse(text)),
        _ => new Identifier(text),
    };

    [Fact]
    public void DslProgramAssemblesToTheManualsBytes()
    {
        // The JR NZ sits after 30 bytes at 801Eh, so the next instruction is at 8020h and the
        // offset back to 8000h is -32 (E0). "forward" is at 8028h, six bytes past the JR at
        // 8020h–8021h.
        var output = Assemble(Label("start"),
                              RES2([HL]), RES2([IX + 5]), RES2([IX - 3], B), SET3([IY + 1]), SET3([IY + 1], A),
                              RL(B), RR([HL]), SLA([IX + 2]), SRA([IX + 4], B),
                              JR(NZ, "start"), JR("forward"), JP("start"), JP(Z, "forward"),
                              Label("forward"), RLA());

        // The indexed CB forms put the displacement before the final byte: RES 2,(IX-3),B is DD CB
        // FD 90.
        Assert.Equal("CB96" + "DDCB0596" + "DDCBFD90" + "FDCB01DE" + "FDCB01DF" +
                     "CB10" + "CB1E" + "DDCB0226" + "DDCB0428" +
                     "20E0" + "1806" + "C30080" + "CA2880" +
                     "17", Hex(output));
    }

    /// <summary>
    /// Each DSL method (the span forms build the same nodes) with its operands: registers and
    /// conditions, (IX+7)/(IY+7), a word 1234h or an offset -2.
    /// </summary>
    [Fact]
    public void EveryDslMethodAssembles()
    {
        // Builds one argument per parameter type. Class types come from their parameterless
        // constructor, ReferenceOrWord is 1234h and ReferenceOrOffset is -2. Any other type is
        // taken as generic, built through its non-public constructor from an operand of its first
        // type argument, plus displacement 7 when the name starts with RegisterWithOffset.
        static object Operand(Type type) => type switch
        {
            { IsClass: true } => Activator.CreateInstance(type)!,
            { Name: "ReferenceOrWord" } => (ReferenceOrWord)0x1234,
            { Name: "ReferenceOrOffset" } => (ReferenceOrOffset)(-2),
            _ => Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null,
                                          [Operand(type.GetGenericArguments()[0]), .. type.Name.StartsWith("RegisterWithOffset") ? new object[] { (sbyte)7 } : []], null)!,
        };

        // Methods with ref-struct (span) parameters are excluded because reflection cannot box
        // such arguments for Invoke.
        var methods = typeof(Z80Assembly).GetMethods().Where(m => m.ReturnType == typeof(Opcode) && !m.GetParameters().Any(p => p.ParameterType.IsByRefLike));

        Assert.All(methods, method => Assert.Empty(Assemble((Opcode)method.Invoke(null, method.GetParameters().Select(p => Operand(p.ParameterType)).ToArray())!).Errors));
    }

    [Fact]
    public void ParsedProgramAssemblesAndAWrongOperandIsReportedOnItsNode()
    {
        // DJNZ follows 22 bytes and sits at 8016h, so the offset from 8018h back to loop at 8000h
        // is -24 (E8).
        Assert.Equal("DD7E03" + "213412" + "77" + "80" + "19" + "F5" + "FDE1" + "ED78" + "D3FE" + "08" + "ED56" +
                     "C40080" + "10E8" + "C9",
                     AssembleParsed("loop:;LD A,(IX+3);LD HL,1234h;LD (HL),A;ADD A,B;ADD HL,DE;PUSH AF;POP IY;" +
                                    "IN A,(C);OUT (0FEh),A;EX AF,AF';IM 1;CALL NZ,loop;DJNZ loop;RET"));

        // 300 does not fit the byte operand of LD A,n, so the single error must point at this
        // literal node.
        var tooBig = new NumberLiteral(300);
        var output = Assemble(new Command("LD", new Identifier("A"), tooBig));

        Assert.Equal(tooBig, Assert.Single(output.Errors).Node);
    }

    /// <summary>
    /// (IX) with no offset still gets a displacement byte of 0, and LD BC,(nn) needs ED while LD
    /// HL,(nn) has the one-byte form 2A.
    /// </summary>
    [Theory]
    [InlineData("LD (IY-2),7", "FD36FE07")]
    [InlineData("BIT 7,(IY+1)", "FDCB017E")]
    [InlineData("RES 0,(IX)", "DDCB0086")]
    [InlineData("LD BC,(1234h)", "ED4B3412")]
    [InlineData("LD HL,(1234h)", "2A3412")]
    [InlineData("JP (IY)", "FDE9")]
    public void PrefixedFormsTakeTheirPrefixAndTheOffsetAfterIt(string instruction, string bytes) =>
        Assert.Equal(bytes, AssembleParsed(instruction));

    /// <summary>
    /// A number, even in parentheses, must match a memory or immediate form, and C after JP must be
    /// read as the carry condition.
    /// </summary>
    [Theory]
    [InlineData("LD A,(4000h)", "3A0040")]
    [InlineData("JP C,1234h", "DA3412")]
    [InlineData("RST 38h", "FF")]
    public void RegisterOperandsAreNotTakenForNumbersOrLabels(string instruction, string bytes) =>
        Assert.Equal(bytes, AssembleParsed(instruction));

    /// <summary>
    /// JR to itself counts from 8002h, the byte after the instruction, so the offset is -2 (FE).
    /// </summary>
    [Fact]
    public void RelativeJumpsCountFromTheNextInstruction() =>
        Assert.Equal("18FE", AssembleParsed("t:;JR t"));

    [Theory]
    [InlineData("LD IXL,IXH", "DD6C")]
    [InlineData("SLL B", "CB30")]
    [InlineData("RLC (IX+1),C", "DDCB0101")]
    [InlineData("IN (C)", "ED70")]
    [InlineData("OUT (C),0", "ED71")]
    public void UndocumentedFormsAssemble(string instruction, string bytes) =>
        Assert.Equal(bytes, AssembleParsed(instruction));

    /// <summary>
    /// DD/FD before an instruction that does not use HL, and ED before a byte it does not define,
    /// are read as the plain instruction (or NOP), 4 T-states slower.
    /// </summary>
    [Theory]
    [InlineData("DD3E05", "LD A,NN", 11)]
    [InlineData("ED00", "NOP", 8)]
    public void IgnoredPrefixesReadAsThePlainInstruction(string bytes, string form, int tStates)
    {
        // One 00 byte is appended after the form under test, and a four-byte stack buffer is
        // passed to the lookup.
        var definition = new OpcodeInstructionLookup(OpcodeDefinitions).GetOpcodeDefinition(new ArrayMemoryReader(Convert.FromHexString(bytes + "00")), stackalloc byte[4]);

        // DD3E05 is three bytes that read as LD A,NN at 7 + 4 = 11 T-states.
        Assert.Equal((form, tStates, bytes.Length / 2), (definition.ToString(), (int)definition.TStates1, (int)definition.Length));
    }

    /// <summary>
    /// The emulator adds TStates1 when a condition fails or a block instruction ends, TStates2 when
    /// it jumps or repeats.
    /// </summary>
    [Theory]
    [InlineData("JR NZ,NN", 7, 12)]
    [InlineData("RET", 10, null)]
    public void ConditionalAndRepeatingFormsHaveBothTimings(string form, int notTaken, int? taken)
    {
        // RET has no second timing, so TStates2 must be null.
        var definition = OpcodeDefinitions.Single(d => d.ToString() == form);

        Assert.Equal((notTaken, taken), (definition.TStates1, (int?)definition.TStates2));
    }

    /// <summary>
    /// The emulator indexes an array by key, and the disassembler's byte tree must lead every byte
    /// form, operands zero, back to its own definition.
    /// </summary>
    [Fact]
    public void KeysAreDenseAndEachByteFormReadsBackAsItsDefinition()
    {
        // Keys are checked across definitions and their alternatives together, and the sorted keys
        // must equal 0..n-1, each exactly once.
        var all = OpcodeDefinitions.SelectMany(d => d.DefinitionAndAlternatives).ToArray();
        var lookup = new OpcodeInstructionLookup(OpcodeDefinitions);

        Assert.Equal(Enumerable.Range(0, all.Length), all.Select(d => (int)d.Key).Order());
        foreach (var definition in all)
        {
            // Operand positions, which are null in the template, become 0, and Assert.Same
            // requires the lookup to return this very instance.
            var bytes = definition.InstructionTemplate.Select(b => b ?? 0).ToArray();
            Assert.Same(definition, lookup.GetOpcodeDefinition(new ArrayMemoryReader(bytes), stackalloc byte[4]));
        }
    }

    /// <summary>
    /// The Basic emulator finds each definition's instruction by class name.
    /// </summary>
    [Fact]
    public void NamesAreTheEmulatorsInstructionClasses()
    {
        // Only concrete subclasses of Z80Instruction count. With Distinct on the definition names,
        // the sorted lists must match both ways: each class has a definition and each definition
        // name has a class.
        var classes = typeof(Z80Instruction).Assembly.GetTypes()
                                            .Where(t => !t.IsAbstract && t.IsAssignableTo(typeof(Z80Instruction)))
                                            .Select(t => t.Name);

        Assert.Equal(classes.Order(), OpcodeDefinitions.Select(d => d.Name).Distinct().Order());
    }
}
