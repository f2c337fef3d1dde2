namespace TordeBex.OakIO.ZXSpectrum.Tape;

/// <summary>
/// A tape image: TAP, TZX or PZX.
/// </summary>
public abstract class ZXSpectrumTapeFile(FileFormat format) : IOFile(format);
