/*
 * Lists the Deathchase actions: steering, speed change and firing, alone or combined.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public enum DeathchaseAction
{
    None,
    Left,
    Right,
    Accelerate,
    AccelerateLeft,
    AccelerateRight,
    Decelerate,
    DecelerateLeft,
    DecelerateRight,
    Fire,
    FireLeft,
    FireRight,
    FireAccelerate,
    FireAccelerateLeft,
    FireAccelerateRight
}
