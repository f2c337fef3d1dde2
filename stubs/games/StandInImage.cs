// Stand-in: the three games' own images cannot be had, so each game class runs on a small program of ours at the
// addresses the class uses. This file assembles such a program (text parsed into the assembler's Command nodes) with
// the project's assembler and saves it with the project's Z80 snapshot writer (48K, IM 1 with the ROM's handler).
using TordeBex.OakAsm;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.IO;
using TordeBex.OakAsm.Parsing;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using static TordeBex.OakAsm.Z80.Z80Assembly;

namespace TordeBex.Oak.Stubs.Games;

public static class StandInImage
{
    /// <summary>
    /// The program assembled (see Assemble) and saved as a 48K snapshot that starts at pc.
    /// </summary>
    public static byte[] Build(string program, ushort pc)
    {
        var output = Assemble(program);
        if (output.Errors.Count > 0)
        {
            throw new InvalidOperationException(string.Join(Environment.NewLine, output.Errors.Select(error => error.Error.Text)));
        }

        var memory = new byte[0x10000];
        foreach (var region in output.Regions)
        {
            region.CopyTo(memory);
        }

        var file = Z80V1File.Create48k(memory, compress: true);
        file.Header.Registers.PC = pc;
        file.Header.Registers.SP = 0xFF00;
        file.Header.Registers.IY = 0x5C3A; // The ROM's interrupt handler keeps its keyboard state at IY.
        file.Header.Registers.IR = 0x3F00;
        file.Header.InterruptMode = 1;
        file.Header.IFF1 = file.Header.IFF2 = true;
        file.Header.BorderColour = 1;
        return file.ToByteArray();
    }

    /// <summary>
    /// One instruction per line, "name:" for a label, ';' starts a comment; operands are registers, labels, numbers
    /// (h suffix for hex), "text" (DEFB only) or (operand).
    /// </summary>
    public static Output Assemble(string program)
    {
        var lines = program.Split('\n').Select(line => line.Split(';')[0].Trim()).Where(line => line.Length > 0);
        return new Assembler(OpcodeDefinitions).Assemble(new Source(lines.Select(line => line.EndsWith(':') ? Label(line[..^1]) : Parse(line)).ToArray()));
    }

    /// <summary>Writes a web game's image where WebSourceGame looks before downloading: the temp folder.</summary>
    public static void PutInCache(string fileName, byte[] image) => File.WriteAllBytes(Path.Combine(Path.GetTempPath(), fileName), image);

    private static OakAsmNode Parse(string instruction)
    {
        var parts = instruction.Split(' ', 2);
        var operands = parts.Length > 1 ? parts[1].Split(',', StringSplitOptions.TrimEntries).SelectMany(Operand) : [];
        return new Command(parts[0], operands.ToArray());
    }

    private static IEnumerable<OakAsmNode> Operand(string text) => text switch
    {
        ['"', .. var inner, '"'] => inner.Select(character => new NumberLiteral(character)),
        ['(', .. var inner, ')'] => [new ValueAt(Operand(inner).Single())],
        [>= '0' and <= '9', ..] => [new NumberLiteral(text.EndsWith('h') ? Convert.ToInt32(text[..^1], 16) : int.Parse(text))],
        _ => [new Identifier(text)],
    };
}
