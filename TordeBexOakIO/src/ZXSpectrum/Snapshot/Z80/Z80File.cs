namespace TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;

/// <summary>
/// A 48K Z80 snapshot: the header and the RAM from 0x4000 to 0xFFFF.
/// </summary>
public abstract class Z80File : ZXSpectrumSnapshotFile
{
    internal const int RamStart = 0x4000;
    internal const int RamLength = 0xC000;

    private protected Z80File(Z80V1Header header, byte[] ram, bool compressed) : base(Z80Format.Instance)
    {
        Header = header;
        Ram = ram;
        Compressed = compressed;
    }

    public Z80V1Header Header { get; }

    public override RegisterSnapshot Registers => Header.Registers;

    /// <summary>
    /// The 48K of RAM, 0x4000 to 0xFFFF.
    /// </summary>
    public byte[] Ram { get; }

    /// <summary>
    /// Whether the memory is written compressed.
    /// </summary>
    public bool Compressed { get; }

    public override void LoadInto(Span<byte> memory) => Ram.CopyTo(memory[RamStart..]);
}

/// <summary>
/// A version 1 Z80 snapshot: one 48K memory block.
/// </summary>
public sealed class Z80V1File : Z80File
{
    internal Z80V1File(Z80V1Header header, byte[] ram, bool compressed) : base(header, ram, compressed)
    {
    }

    /// <summary>
    /// Takes the RAM of a 64K memory image; the header is left for the caller to fill.
    /// </summary>
    public static Z80V1File Create48k(ReadOnlySpan<byte> memory, bool compress) => new(new Z80V1Header(), memory.Slice(RamStart, RamLength).ToArray(), compress);
}

/// <summary>
/// A version 2 Z80 snapshot of a 48K machine: memory in 16K pages. Version 3 files of a 48K machine
/// read as this too; they differ only in a longer additional header.
/// </summary>
public sealed class Z80V2File : Z80File
{
    internal Z80V2File(Z80V1Header header, byte[] ram, bool compressed) : base(header, ram, compressed)
    {
    }

    /// <inheritdoc cref="Z80V1File.Create48k"/>
    public static Z80V2File Create48k(ReadOnlySpan<byte> memory, bool compress) => new(new Z80V1Header(), memory.Slice(RamStart, RamLength).ToArray(), compress);
}
