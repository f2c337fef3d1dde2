/*
 * A parsed TZX tape: its blocks in file order, tied to TzxFormat.
 */
namespace TordeBex.OakIO.ZXSpectrum.Tape.Tzx;

public sealed class TzxFile(IReadOnlyList<TzxBlock> blocks) : ZXSpectrumTapeFile(TzxFormat.Instance)
{
    public IReadOnlyList<TzxBlock> Blocks { get; } = blocks;
}
