/*
 * Picks a reader by the file name's extension from five formats, matched without regard to case,
 * and reads the stream with it. A .zip is opened without closing the caller's stream. Exactly one
 * of its entries must have a known extension, and that entry's stream goes back through Load under
 * the entry's name.
 */
using System.IO.Compression;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using TordeBex.OakIO.ZXSpectrum.Tape.Pzx;
using TordeBex.OakIO.ZXSpectrum.Tape.Tap;
using TordeBex.OakIO.ZXSpectrum.Tape.Tzx;

namespace TordeBex.OakIO.ZXSpectrum;

/// <summary>
/// Reads a ZX Spectrum file in the format its extension names; a .zip holding one such file
/// reads as that file.
/// </summary>
public static class ZXSpectrumFileFormat
{
    private static readonly FileFormat[] Formats = [Z80Format.Instance, TapFormat.Instance, TzxFormat.Instance, PzxFormat.Instance, RzxFormat.Instance];

    public static IOFile Load(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Load(Path.GetFileName(path), stream);
    }

    public static IOFile Load(string fileName, Stream stream)
    {
        // ".TZX" becomes "TZX"; a name with no extension gives an empty string, which matches no
        // format.
        string extension = Path.GetExtension(fileName).TrimStart('.');
        if (extension.Equals("zip", StringComparison.OrdinalIgnoreCase))
        {
            using ZipArchive archive = new(stream, ZipArchiveMode.Read, true);
            // Only entries with a known extension count. A readme beside a .tap is ignored, but a
            // .tap and a .tzx together are refused.
            ZipArchiveEntry[] entries = archive.Entries.Where(e => FindFormat(Path.GetExtension(e.Name).TrimStart('.')) is not null).ToArray();
            if (entries.Length != 1)
            {
                throw new InvalidDataException($"{fileName} holds {entries.Length} ZX Spectrum files, not one.");
            }

            using Stream entryStream = entries[0].Open();
            return Load(entries[0].Name, entryStream);
        }

        FileFormat format = FindFormat(extension) ?? throw new NotSupportedException($"{extension} files are not supported.");
        return format.Read(stream);
    }

    private static FileFormat? FindFormat(string extension) => Formats.FirstOrDefault(f => f.FileExtension.Equals(extension, StringComparison.OrdinalIgnoreCase));
}
