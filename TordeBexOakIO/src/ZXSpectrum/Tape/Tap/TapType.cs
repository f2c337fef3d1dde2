/*
 * Lists four kinds of tape block content.
 */
namespace TordeBex.OakIO.ZXSpectrum.Tape.Tap;

public enum TapType : int
{
   /// <summary>
   /// Values count up from zero, so reordering members changes them.
   /// </summary>
   Program,
   NumberArray,
   CharacterArray,
   Code
}
