/*
 * Turns OakAsm syntax nodes into formatted assembly text under one FormattingConfiguration. Every
 * overload ends in a TextWriter overload, which has LayoutBuilder build a Layout of lines and then
 * writes it. String overloads collect the text in a StringWriter, and stream overloads wrap the
 * caller's stream.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting;

public sealed class AssemblyFormatter(FormattingConfiguration configuration)
{
    public static readonly AssemblyFormatter Default = new(new FormattingConfiguration());

    public string Write(Ast.OakAsmNode node)
    {
        using var writer = new StringWriter();
        Write(node, writer);
        return writer.ToString();
    }

    public void Write(Ast.OakAsmNode node, Stream stream)
    {
        // leaveOpen keeps the caller's stream usable after this writer is disposed, and disposing
        // the writer flushes the buffered text into the stream.
        using var writer = new StreamWriter(stream, leaveOpen: true);
        Write(node, writer);
    }

    [SuppressMessage("Design", "MRCS03:Do not pass optional arguments", Justification = "It's what it's there for.")]
    public void Write(Ast.OakAsmNode node, TextWriter writer) => Layout.LayoutBuilder.Build(configuration, node).Write(writer);

    /// <summary>
    /// A sequence of nodes is always laid out as a full source, so the text ends with a newline
    /// even when no node is a Source.
    /// </summary>
    public string Write(IEnumerable<Ast.OakAsmNode> nodes)
    {
        using var writer = new StringWriter();
        Write(nodes, writer);
        return writer.ToString();
    }

    public void Write(IEnumerable<Ast.OakAsmNode> nodes, Stream stream)
    {
        using var writer = new StreamWriter(stream, leaveOpen: true);
        Write(nodes, writer);
    }

    [SuppressMessage("Design", "MRCS03:Do not pass optional arguments", Justification = "It's what it's there for.")]
    public void Write(IEnumerable<Ast.OakAsmNode> nodes, TextWriter writer) => Layout.LayoutBuilder.Build(configuration, nodes).Write(writer);
}
