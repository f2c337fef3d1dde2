/*
 * Byte type codes that tell the kinds of OER stream blocks apart.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Oer;

public enum OerBlockType : byte
{
    Unknown     = 0x00,
    Snapshot    = 0x01,
    Recording   = 0x02
}
