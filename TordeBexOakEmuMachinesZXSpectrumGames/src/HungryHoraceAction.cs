/*
 * Hungry Horace actions: no input or one of four directions.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public enum HungryHoraceAction
{
    None,
    Left,
    Right,
    Up,
    Down,
}
