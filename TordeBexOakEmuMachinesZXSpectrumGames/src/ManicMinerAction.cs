namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

/// <summary>
/// Actions for Manic Miner; each maps to one fixed key combination.
/// </summary>
public enum ManicMinerAction
{
    None,
    MoveLeft,
    MoveRight,
    JumpUp,
    JumpLeft,
    JumpRight
}
