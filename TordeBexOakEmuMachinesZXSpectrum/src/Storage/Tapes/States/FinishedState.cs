namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;

/// <summary>
/// The end of the tape: the level stays and time is never handed on.
/// </summary>
public sealed class FinishedState : TapeState
{
    public override int Advance(int tStates) => 0;
}
