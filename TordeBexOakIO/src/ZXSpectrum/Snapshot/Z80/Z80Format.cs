/*
 * Converts 48K Spectrum snapshots between the Z80 byte layout and Z80File objects. Read decodes
 * the fixed 30-byte header through ReadHeader. A nonzero program counter there selects the version
 * 1 path, where the rest of the stream is one 48K image; zero selects the paged path through the
 * additional header and 16K page blocks. Write picks the layout from the file's class and builds
 * the header through WriteHeader. Both directions share the ED ED run-length scheme in Compress
 * and Decompress, and the page-number mapping in PageOffset.
 */
using static System.Buffers.Binary.BinaryPrimitives;

namespace TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;

/// <summary>
/// Reads version 1, 2 and 3 Z80 snapshots of a 48K machine and writes versions 1 and 2.
/// </summary>
public sealed class Z80Format : FileFormat<Z80File>
{
    private const int HeaderLength = 30;
    private const int V2AdditionalHeaderLength = 23;
    private const int PageLength = 0x4000;
    /// <summary>
    /// A page length that marks an uncompressed page (version 3).
    /// </summary>
    private const ushort UncompressedPageLength = 0xFFFF;
    private const byte CompressionMarker = 0xED;

    public static Z80Format Instance { get; } = new();

    private Z80Format() : base("z80")
    {
    }

    public override Z80File Read(Stream stream)
    {
        Z80V1Header z80Header = ReadHeader(stream.ReadExactly(HeaderLength), out ushort pc, out bool compressed);

        // A program counter of zero marks version 2 or 3, whose own program counter follows in
        // the additional header.
        if (pc != 0)
        {
            z80Header.Registers.PC = pc;
            byte[] data = ReadToEnd(stream);
            // Uncompressed data must hold the full 48K; any bytes past it are dropped by the
            // slice.
            if (!compressed && data.Length < Z80File.RamLength)
            {
                throw Truncated();
            }

            // Decompress stops once 48K is produced, so the end marker that Write adds after
            // compressed version 1 data is never read.
            return new Z80V1File(z80Header, compressed ? Decompress(data, Z80File.RamLength) : data[..Z80File.RamLength], compressed);
        }

        int additionalLength = ReadUInt16LittleEndian(stream.ReadExactly(2));
        byte[] additional = stream.ReadExactly(additionalLength);
        // The real program counter is the first word of the additional header; the hardware mode
        // byte follows it.
        z80Header.Registers.PC = ReadUInt16LittleEndian(additional);
        byte hardwareMode = additional[2];
        // Version 2 (23 bytes) numbers the 48K machines 0 and 1; version 3 (54 or 55 bytes) adds 3
        // (48K with an M.G.T. interface).
        if (!(hardwareMode is 0 or 1 || (hardwareMode == 3 && additionalLength != V2AdditionalHeaderLength)))
        {
            throw new NotSupportedException($"Z80 hardware mode {hardwareMode} is not a 48K machine.");
        }

        byte[] ram = new byte[Z80File.RamLength];
        int pages = 0;
        // Each page block carries its own compression, so the header's flag bit is dropped and the
        // file counts as compressed if any page was.
        compressed = false;
        while (stream.ReadByte() is var low and >= 0)
        {
            byte[] pageHeader = stream.ReadExactly(2);
            // A page header is the length's low byte, its high byte and the page number.
            int length = low | (pageHeader[0] << 8);
            // PageOffset throws for any page number other than 4, 5 and 8, so any other page stops
            // the read.
            Span<byte> page = ram.AsSpan(PageOffset(pageHeader[1]), PageLength);
            if (length == UncompressedPageLength)
            {
                stream.ReadExactly(page);
            }
            else
            {
                // A compressed page must expand to exactly 16K; Decompress throws if its data run
                // out first.
                Decompress(stream.ReadExactly(length), page.Length).CopyTo(page);
                compressed = true;
            }

            pages++;
        }

        // This counts page blocks read, not distinct pages; fewer than three blocks cannot fill
        // the three 16K pages.
        if (pages < 3)
        {
            throw Truncated();
        }

        return new Z80V2File(z80Header, ram, compressed);
    }

    public override void Write(Z80File file, Stream stream)
    {
        bool v1 = file is Z80V1File;
        // Version 2 stores PC 0 in the main header, which is what sends Read down the paged path.
        // The compressed bit is set only for compressed version 1 files.
        stream.Write(WriteHeader(file.Header, v1 ? file.Registers.PC : (ushort)0, v1 && file.Compressed));
        if (v1)
        {
            if (file.Compressed)
            {
                stream.Write(Compress(file.Ram));
                stream.Write([0x00, CompressionMarker, CompressionMarker, 0x00]);
            }
            else
            {
                stream.Write(file.Ram);
            }

            return;
        }

        // The additional header: its length, the program counter and hardware mode 0 (48K); the
        // rest (128K and sound chip state) stays zero.
        byte[] additional = new byte[2 + V2AdditionalHeaderLength];
        // The array is the length word (23) followed by 23 bytes. The hardware mode sits at offset
        // 4 of this array and stays 0.
        WriteUInt16LittleEndian(additional, V2AdditionalHeaderLength);
        WriteUInt16LittleEndian(additional.AsSpan(2), file.Registers.PC);
        stream.Write(additional);

        // Pages go out in the order 4, 5, 8; Read places each page by its number, so the order
        // does not affect reading.
        foreach (byte pageNumber in (byte[])[4, 5, 8])
        {
            ReadOnlySpan<byte> page = file.Ram.AsSpan(PageOffset(pageNumber), PageLength);
            // Uncompressed pages use the version 3 length marker.
            byte[] data = file.Compressed ? Compress(page) : page.ToArray();
            byte[] pageHeader = new byte[3];
            // A compressed page stores its compressed size. An uncompressed page stores 0xFFFF,
            // and Read then copies 16K raw.
            WriteUInt16LittleEndian(pageHeader, file.Compressed ? (ushort)data.Length : UncompressedPageLength);
            pageHeader[2] = pageNumber;
            stream.Write(pageHeader);
            stream.Write(data);
        }
    }

    /// <summary>
    /// The 48K pages: 8 is 0x4000, 4 is 0x8000 and 5 is 0xC000.
    /// </summary>
    private static int PageOffset(byte pageNumber) => pageNumber switch
                                                      {
                                                          8 => 0x0000,
                                                          4 => 0x4000,
                                                          5 => 0x8000,
                                                          _ => throw new InvalidDataException($"Z80 page {pageNumber} is not a 48K RAM page.")
                                                      };

    private static Z80V1Header ReadHeader(byte[] header, out ushort pc, out bool compressed)
    {
        Z80V1Header z80Header = new();
        RegisterSnapshot registers = z80Header.Registers;
        // Old files write 255 for 1 in the flags byte.
        byte flags = header[12] == 0xFF ? (byte)1 : header[12];

        // A is stored before F, the reverse of the little-endian words around it, so AF is
        // assembled by hand; the shadow AF at 21 and 22 is built the same way.
        registers.AF = (ushort)((header[0] << 8) | header[1]);
        registers.BC = Word(header, 2);
        registers.HL = Word(header, 4);
        pc = Word(header, 6);
        registers.SP = Word(header, 8);
        // Bit 7 of R is kept in bit 0 of the flags.
        registers.IR = (ushort)((header[10] << 8) | (header[11] & 0x7F) | ((flags & 1) << 7));
        // The border colour is in bits 1 to 3 of the flags byte.
        z80Header.BorderColour = (byte)((flags >> 1) & 7);
        compressed = (flags & 0x20) != 0;
        registers.DE = Word(header, 13);
        registers.Shadow.BC = Word(header, 15);
        registers.Shadow.DE = Word(header, 17);
        registers.Shadow.HL = Word(header, 19);
        registers.Shadow.AF = (ushort)((header[21] << 8) | header[22]);
        registers.IY = Word(header, 23);
        registers.IX = Word(header, 25);
        z80Header.IFF1 = header[27] != 0;
        z80Header.IFF2 = header[28] != 0;
        z80Header.InterruptMode = (byte)(header[29] & 3);

        return z80Header;
    }

    private static byte[] WriteHeader(Z80V1Header z80Header, ushort pc, bool compressed)
    {
        RegisterSnapshot registers = z80Header.Registers;
        byte[] header = new byte[HeaderLength];

        header[0] = (byte)(registers.AF >> 8);
        header[1] = (byte)registers.AF;
        SetWord(header, 2, registers.BC);
        SetWord(header, 4, registers.HL);
        SetWord(header, 6, pc);
        SetWord(header, 8, registers.SP);
        header[10] = (byte)(registers.IR >> 8);
        // R's bit 7 moves to flags bit 0 instead; for example, IR 0x3F95 writes 0x3F and 0x15 and
        // sets flags bit 0.
        header[11] = (byte)(registers.IR & 0x7F);
        header[12] = (byte)(((registers.IR >> 7) & 1) | ((z80Header.BorderColour & 7) << 1) | (compressed ? 0x20 : 0));
        SetWord(header, 13, registers.DE);
        SetWord(header, 15, registers.Shadow.BC);
        SetWord(header, 17, registers.Shadow.DE);
        SetWord(header, 19, registers.Shadow.HL);
        header[21] = (byte)(registers.Shadow.AF >> 8);
        header[22] = (byte)registers.Shadow.AF;
        SetWord(header, 23, registers.IY);
        SetWord(header, 25, registers.IX);
        header[27] = z80Header.IFF1 ? (byte)1 : (byte)0;
        header[28] = z80Header.IFF2 ? (byte)1 : (byte)0;
        header[29] = (byte)(z80Header.InterruptMode & 3);

        return header;
    }

    private static ushort Word(byte[] data, int offset) => ReadUInt16LittleEndian(data.AsSpan(offset));

    private static void SetWord(byte[] data, int offset, ushort value) => WriteUInt16LittleEndian(data.AsSpan(offset), value);

    private static byte[] ReadToEnd(Stream stream)
    {
        using MemoryStream memory = new();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    private static EndOfStreamException Truncated() => new("The Z80 file ends before its memory image.");

    /// <summary>
    /// ED ED nn bb stands for nn copies of bb; any other byte stands for itself.
    /// </summary>
    internal static byte[] Decompress(ReadOnlySpan<byte> data, int length)
    {
        byte[] result = new byte[length];
        int input = 0;
        int output = 0;
        while (output < length)
        {
            if (input >= data.Length)
            {
                throw Truncated();
            }

            // A run needs two EDs in a row. A lone ED, or an ED as the last byte, is copied as a
            // literal.
            if (data[input] == CompressionMarker && input + 1 < data.Length && data[input + 1] == CompressionMarker)
            {
                // The count byte and the value byte must both follow the two markers.
                if (input + 3 >= data.Length)
                {
                    throw Truncated();
                }

                // The count is clamped to the space left. For example, with three bytes left, ED
                // ED 05 AA writes three 0xAA.
                int count = Math.Min(data[input + 2], length - output);
                result.AsSpan(output, count).Fill(data[input + 3]);
                output += count;
                input += 4;
            }
            else
            {
                result[output++] = data[input++];
            }
        }

        return result;
    }

    /// <summary>
    /// Runs of five or more equal bytes, and of two or more EDs, become ED ED nn bb. The byte after
    /// a single ED is written as it is, so that it never starts a run.
    /// </summary>
    internal static byte[] Compress(ReadOnlySpan<byte> data)
    {
        using MemoryStream result = new();
        int index = 0;
        while (index < data.Length)
        {
            byte value = data[index];
            int run = 1;
            // A run stops at 255 because the count is one byte. For example, 300 zeros become ED
            // ED FF 00, then ED ED 2D 00 for the remaining 45.
            while (index + run < data.Length && data[index + run] == value && run < 255)
            {
                run++;
            }

            // Two EDs are always encoded, because a literal ED ED would read back as a run marker;
            // ED ED becomes ED ED 02 ED.
            if (run >= 5 || (value == CompressionMarker && run >= 2))
            {
                result.Write([CompressionMarker, CompressionMarker, (byte)run, value]);
                index += run;
                continue;
            }

            result.WriteByte(value);
            index++;
            // The byte after a single ED is copied literally so it cannot start a run. For
            // example, ED followed by five 0x41 becomes ED 41 41 41 41 41. Writing ED ED ED 05 41
            // instead would decode as a run of 5 copies of 0x41 that loses the ED, or misread the
            // count.
            if (value == CompressionMarker && index < data.Length)
            {
                result.WriteByte(data[index++]);
            }
        }

        return result.ToArray();
    }
}
