/*
 * Holds the PZX blocks that PzxFormat.Read produces, in file order.
 */
namespace TordeBex.OakIO.ZXSpectrum.Tape.Pzx;

public sealed class PzxFile(IReadOnlyList<PzxBlock> blocks) : ZXSpectrumTapeFile(PzxFormat.Instance)
{
    public IReadOnlyList<PzxBlock> Blocks { get; } = blocks;
}
