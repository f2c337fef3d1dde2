namespace TordeBex.OakIO.ZXSpectrum.Tape.Tap;

public sealed class TapFile(IReadOnlyList<TapBlock> blocks) : ZXSpectrumTapeFile(TapFormat.Instance)
{
    public IReadOnlyList<TapBlock> Blocks { get; } = blocks;

    /// <summary>
    /// Copies each code block to the address its header gives; other blocks are not loaded.
    /// </summary>
    public override void LoadInto(Span<byte> memory)
    {
        foreach (TapBlock block in Blocks.Where(b => b.Header.Type == TapType.Code))
        {
            block.Data.AsSpan(1, block.Data.Length - 2).CopyTo(memory[block.Header.Parameter1..]);
        }
    }
}
