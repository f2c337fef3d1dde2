/*
 * Builds a Z80 program as a syntax tree, assembles it at 8000h and prints its disassembly. It then
 * runs the program on a 48K emulator and writes a screenshot and an HTML dump into the folder
 * named by the first argument.
 */
using TordeBex.OakAsm;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Disassembly;
using TordeBex.OakAsm.Disassembly.Z80;
using TordeBex.OakAsm.Formatting;
using TordeBex.OakAsm.Parsing;
using TordeBex.OakEmu.Machines.ZXSpectrum;
using static TordeBex.OakAsm.Z80.Z80Assembly;

// A small program, from DSL nodes (ORG, labels, JR, SET) and parsed-form commands: a blue border, yellow and red
// stripes over the top third of the screen, and a white bar with one dot set in each of its cells.
var program = new Source(
    ORG(0x8000),
    new Command("ld", new Identifier("a"), new NumberLiteral(1)),
    new Command("out", new ValueAt(new NumberLiteral(0xFE)), new Identifier("a")),
    new Command("ld", new Identifier("hl"), new NumberLiteral(0x4000)),
    Label("pixels"),
    new Command("ld", new ValueAt(new Identifier("hl")), new NumberLiteral(0x0F)),
    new Command("inc", new Identifier("hl")),
    new Command("ld", new Identifier("a"), new Identifier("h")),
    new Command("cp", new NumberLiteral(0x48)),
    JR(NZ, "pixels"),
    new Command("ld", new Identifier("hl"), new NumberLiteral(0x5800)),
    Label("attributes"),
    new Command("ld", new ValueAt(new Identifier("hl")), new NumberLiteral(0x32)),
    new Command("inc", new Identifier("hl")),
    new Command("ld", new Identifier("a"), new Identifier("h")),
    new Command("cp", new NumberLiteral(0x59)),
    JR(NZ, "attributes"),
    new Command("ld", new Identifier("hl"), new NumberLiteral(0x5900)),
    new Command("ld", new Identifier("de"), new NumberLiteral(0x4800)),
    new Command("ld", new Identifier("b"), new NumberLiteral(32)),
    Label("bar"),
    new Command("ld", new ValueAt(new Identifier("hl")), new NumberLiteral(0x38)),
    new Command("ex", new Identifier("de"), new Identifier("hl")),
    SET3([HL]),
    new Command("ex", new Identifier("de"), new Identifier("hl")),
    new Command("inc", new Identifier("hl")),
    new Command("inc", new Identifier("de")),
    new Command("djnz", new Identifier("bar")),
    Label("end"),
    JR("end"));

var output = new Assembler(OpcodeDefinitions).Assemble(program);
// One ORG and no gaps give one region. Single throws if there are none, as when assembly reports
// an error.
var region = output.Regions.Single();
// Sized from address 0 to the end of the code so the region's bytes land at their own addresses;
// ExcludeBefore keeps the zeros below 8000h out of the listing.
var bytes = new byte[0x8000 + region.Count];
region.CopyTo(bytes);
// 8000h is the one entry point to trace from.
var disassembly = Z80Disassembler.Instance.Disassemble(new DisassemblerOptions { ExcludeBefore = 0x8000 }, "example", bytes, [0x8000]);
Console.Write(AssemblyFormatter.Default.Write(disassembly));

var spectrum = ZXSpectrum.Create48k(EmulatorType.Fast);
// No snapshot sets the registers, so PC is pointed at the code by hand after loading.
spectrum.Memory.Load(output);
spectrum.Cpu.Registers.PC = 0x8000;
// The program ends in a JR to itself, so any extra frames leave the screen as drawn.
spectrum.ExecuteFrames(5);

// The first argument is required; the folder is created if it does not exist.
Directory.CreateDirectory(args[0]);
File.WriteAllBytes(Path.Combine(args[0], "screenshot.bmp"), spectrum.Screen.Image.ToBmp());
spectrum.Dump().SaveHtml(Path.Combine(args[0], "dump.html"));
