namespace TordeBex.OakCpu.Z80;

/// <summary>
/// One T-state of Z80StepEmulator. Function runs on that T-state (null for a T-state that only
/// holds the bus), ActionRequired and Pins describe the bus cycle the caller sees, and NextStep is
/// the step of the following T-state unless Function sets currentStep itself. A step reached
/// through a decode table that carries an Overlap is never run: the decode defers the overlap to
/// the next fetch and goes on at NextStep.
/// </summary>
internal unsafe struct Step
{
    public delegate*<Z80StepEmulator, ref ActionRequired, void> Function;
    public delegate*<Z80StepEmulator, void> Overlap;
    public ushort NextStep;
    public ActionRequired ActionRequired;
    public Z80Pins Pins;
}
