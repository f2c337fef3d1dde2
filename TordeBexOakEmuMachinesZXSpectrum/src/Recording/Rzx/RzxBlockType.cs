/*
 * Type codes for RZX blocks, where only creator information is defined.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

public enum RzxBlockType : byte
{
    Unknown            = 0x00,
    CreatorInformation = 0x10
}
