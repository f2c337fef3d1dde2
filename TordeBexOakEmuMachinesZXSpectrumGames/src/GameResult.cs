/*
 * Outcome of a game step: still running, won, or lost.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public enum GameResult
{
    None,
    Won,
    Lost
}
