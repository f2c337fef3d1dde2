/*
 * State shared by all listeners during one build: the configuration and the Layout being filled.
 */
using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class Context
{
    [SuppressMessage("Design", "MRCS03:Do not pass optional arguments", Justification = "It's what it's there for.")]
    public Context(FormattingConfiguration configuration, bool isFullSource)
    {
        Configuration = configuration;
        Layout = new Layout(configuration, isFullSource);
    }

    public FormattingConfiguration Configuration { get; }

    public Layout Layout { get; }

    public Line? PreviousLine => Layout.Lines.LastOrDefault();

    /// <summary>
    /// Argument listeners rely on the last added line being an AssemblyLine; anything else throws.
    /// </summary>
    public AssemblyLine CurrentAssemblyLine => PreviousLine as AssemblyLine ?? throw new InvalidOperationException("No current AssemblyLine.");
}
