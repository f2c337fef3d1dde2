/*
 * Builds an HTML report of the emulated machine's state. It loads an embedded HTML template and
 * replaces its brace-delimited placeholders with values taken from the machine: a base64 Z80
 * snapshot, a base64 BMP screenshot, the border colour and pressed keys, register values in hex,
 * up to seven disassembled instructions starting at PC, and an optional exception. ToHtml does all
 * the substitution on one StringBuilder, while WriteHtml and SaveHtml only write that string out.
 * Derived classes can change Title and Filename and can add an extra HTML fragment.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Disassembly;
using TordeBex.OakAsm.Formatting;
using TordeBex.OakAsm.Disassembly.Z80;
using System.Text;

namespace TordeBex.OakEmu.Machines.ZXSpectrum;

public class Dump
{
    internal Dump(ZXSpectrum spectrum, Exception? exception = null)
    {
        Spectrum = spectrum;
        Exception = exception;
    }

    public ZXSpectrum Spectrum { get; }

    public Exception? Exception { get; }

    public virtual string Title => "OakEmu Dump";

    public virtual string Filename => "OakEmuDump";

    public void SaveHtml(string path)
    {
        using var fileStream = File.Create(path);
        WriteHtml(fileStream);
    }

    public void WriteHtml(Stream stream)
    {
        var html = ToHtml();

        // leaveOpen keeps the caller's stream usable after the writer is disposed; disposing the
        // writer still flushes the text, which uses StreamWriter's default UTF-8 encoding.
        using var writer = new StreamWriter(stream, leaveOpen: true);
        writer.Write(html);
    }

    public string ToHtml()
    {
        // Each step replaces its placeholders wherever they occur, including inside text inserted
        // by earlier steps. Extra data goes in before the registers, so a "{PC}" in it would be
        // filled in. The encoded exception text goes in last, so placeholders in it stay as
        // written.
        var html = new StringBuilder(LoadTemplate());

        SetHeader(html);
        SetScreenshot(html);
        SetSpectrum(html);
        SetExtraData(html);
        SetRegisters(html);
        SetDisassembly(html);
        SetException(html);

        return html.ToString();
    }

    private void SetHeader(StringBuilder html)
    {
        html.Replace("{Title}", Title);
        html.Replace("{Filename}", Filename);

        html.Replace("{Snapshot}", GetSnapshot());
    }

    private void SetScreenshot(StringBuilder html)
    {
        IReadOnlyPixelImage image = Spectrum.Screen.Image;
        html.Replace("{ScreenshotWidth}", image.Width.ToString());
        html.Replace("{ScreenshotHeight}", image.Height.ToString());
        // The BMP bytes are base64-encoded so they can sit inside the text template.
        var bmp = image.ToBmp();
        html.Replace("{Screenshot}", Convert.ToBase64String(bmp));
    }

    private void SetSpectrum(StringBuilder html)
    {
        html.Replace("{Border}", Spectrum.Screen.Border.ToString());
        html.Replace("{KeysPressed}", Spectrum.Keyboard.Pressed.ToString());
    }

    private void SetExtraData(StringBuilder html)
    {
        html.Replace("{ExtraData}", BuildExtraData());
    }

    /// <summary>
    /// Override to supply an HTML fragment for {ExtraData}. It is inserted as is, without encoding,
    /// and the default empty string simply removes the placeholder.
    /// </summary>
    protected virtual string BuildExtraData()
    {
        return "";
    }

    private void SetRegisters(StringBuilder html)
    {
        Cpu.Z80Registers registers = Spectrum.Cpu.Registers;

        html.Replace("{AF}", ToHex(registers.AF));
        html.Replace("{A}", ToHex(registers.A));
        html.Replace("{F}", ToHex(registers.F));
        // The primed placeholders take the shadow register set.
        html.Replace("{AF'}", ToHex(registers.Shadow.AF));

        html.Replace("{BC}", ToHex(registers.BC));
        html.Replace("{B}", ToHex(registers.B));
        html.Replace("{C}", ToHex(registers.C));
        html.Replace("{BC'}", ToHex(registers.Shadow.BC));

        html.Replace("{DE}", ToHex(registers.DE));
        html.Replace("{D}", ToHex(registers.D));
        html.Replace("{E}", ToHex(registers.E));
        html.Replace("{DE'}", ToHex(registers.Shadow.DE));

        html.Replace("{HL}", ToHex(registers.HL));
        html.Replace("{H}", ToHex(registers.H));
        html.Replace("{L}", ToHex(registers.L));
        html.Replace("{HL'}", ToHex(registers.Shadow.HL));

        html.Replace("{IX}", ToHex(registers.IX));
        html.Replace("{IXH}", ToHex(registers.IXH));
        html.Replace("{IXL}", ToHex(registers.IXL));

        html.Replace("{PC}", ToHex(registers.PC));
        html.Replace("{IY}", ToHex(registers.IY));
        html.Replace("{IYH}", ToHex(registers.IYH));
        html.Replace("{IYL}", ToHex(registers.IYL));

        html.Replace("{SP}", ToHex(registers.SP));
        html.Replace("{WZ}", ToHex(registers.WZ));

        html.Replace("{I}", ToHex(registers.I));
        html.Replace("{R}", ToHex(registers.R));
        html.Replace("{Q}", ToHex(registers.Q));
    }

    private void SetDisassembly(StringBuilder html)
    {
        var pc = Spectrum.Cpu.Registers.PC;
        // The whole memory image is disassembled with PC as the only entry point. Opcodes are
        // skipped until one is located exactly at PC, and that one and up to six after it are
        // kept. If no opcode sits at PC, the list is empty and all seven rows are cleared.
        var instructions =
            Z80Disassembler.Instance.Disassemble(new DisassemblerOptions(), "Dump", Spectrum.Memory.ToArray(), [pc]).Descendents
                .OfType<Opcode>()
                .SkipWhile(o => (ushort)o.Location != pc)
                .Take(7)
                .Select((o, i) => (Index: i, Instruction: o))
                .ToList();
        // If fewer than seven opcodes follow PC, the remaining "{AddressN}" and "{OpcodeN}"
        // placeholders are cleared, leaving those rows empty.
        foreach (var (i, o) in instructions)
        {
            html.Replace($"{{Address{i}}}", ToHex((ushort)o.Location));
            html.Replace($"{{Opcode{i}}}", AssemblyFormatter.Default.Write(o));
        }
        for (var i = instructions.Count; i < 7; i++)
        {
            html.Replace($"{{Address{i}}}", "");
            html.Replace($"{{Opcode{i}}}", "");
        }
    }

    private void SetException(StringBuilder html)
    {
        if (Exception is null)
        {
            html.Replace("{Exception}", "");
            return;
        }

        // The exception text is HTML-encoded so it shows as it is.
        var section = $"<section>\n <h2>Exception</h2>\n <code>\n     {System.Net.WebUtility.HtmlEncode(Exception.ToString())}\n </code>\n</section>";
        html.Replace("{Exception}", section);
    }

    /// <summary>
    /// The snapshot is the machine state in Z80 version 2 format, base64-encoded into the template.
    /// </summary>
    private string GetSnapshot()
        => Convert.ToBase64String(Spectrum.GetZ80SnapshotV2().ToByteArray());

    private static string LoadTemplate()
    {
        // The resource name is resolved relative to Dump's namespace. If the resource is missing,
        // the stream is null and constructing the StreamReader throws.
        using var stream = typeof(Dump).Assembly.GetManifestResourceStream(typeof(Dump), "Resources.Dump.html")!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Bytes always print as two hex digits, so 10 gives "0x0A".
    /// </summary>
    private static string ToHex(byte @byte) => $"0x{@byte:X2}";

    /// <summary>
    /// Words always print as four digits, so 0x1F3 gives "0x01F3".
    /// </summary>
    private static string ToHex(ushort word) => $"0x{word:X4}";
}
