namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

/// <summary>
/// What one ExecuteStep gives: the game result after the step and the reward (the score change).
/// </summary>
public readonly record struct StepResult(GameResult Result, int Reward);
