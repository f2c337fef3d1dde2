namespace TordeBex.OakAsm.IO.ZXSpectrum.Tap;

/// <summary>
/// Members take implicit values 0 to 3; reordering changes them.
/// </summary>
public enum TapType : int
{
   Program,
   NumberArray,
   CharacterArray,
   Code
}
