/*
 * Marks public instance properties that GameDump lists by name and value.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

[AttributeUsage(AttributeTargets.Property)]
public sealed class IncludeInDumpAttribute : Attribute
{
}
