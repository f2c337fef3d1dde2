/*
 * Replays an RZX file into a video recorder. A fresh Spectrum is built from the file's snapshot
 * and must be Accurate. An RzxReplayController is installed, and each recorded frame runs one
 * T-state at a time until its end condition holds, then is checked. The controller is then
 * removed, and optional extra frames run freely so the video continues past the recording. The
 * controller is also cleared in finally, so a failure or cancellation leaves the machine without
 * it.
 */
using System.Threading;
using TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

public sealed class RzxReplayRunner
{
    /// <summary>
    /// A per-frame ceiling on single-T-state runs. Going past it is reported as bad data instead of
    /// looping forever.
    /// </summary>
    private const ulong MaximumTStatesPerFrame = 139_776;

    private readonly RzxFile file;
    private readonly ScreenType screen;
    private readonly bool enableSound;

    public RzxReplayRunner(RzxFile file, ScreenType screen = ScreenType.Accurate, bool enableSound = true)
    {
        this.file = file;
        this.screen = screen;
        this.enableSound = enableSound;
    }

    public ZXSpectrum CreateSpectrum() => file.CreateSpectrum(screen, enableSound);

    public void ReplayToVideo(IVideoWithSoundRecorder recorder, int extraEndFrames = 0, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(recorder);
        ArgumentOutOfRangeException.ThrowIfNegative(extraEndFrames);

        var spectrum = CreateSpectrum();
        if (spectrum is not AccurateZXSpectrum accurateSpectrum)
        {
            throw new NotSupportedException("RZX replay is only supported by the Accurate emulator.");
        }

        if (accurateSpectrum.ExecutionController != null)
        {
            throw new InvalidOperationException("The Accurate emulator already has an active execution controller.");
        }

        var controller = new RzxReplayController();
        // Snapshots in the OEMU format use continuous replay: a frame ends once its fetches and
        // input are both used up, and StartFrame is never called. Other snapshots end each frame
        // on an instruction boundary and then call StartFrame.
        var continuousReplay = file.Snapshot?.Extension.Equals(RzxExtensions.OakEmuSnapshotExtension, StringComparison.OrdinalIgnoreCase) == true;
        accurateSpectrum.ExecutionController = controller;

        try
        {
            // Recording to video wraps both the replayed frames and the extra frames.
            using (spectrum.Record(recorder))
            {
                foreach (var inputRecording in file.InputRecordings)
                {
                    foreach (var frame in inputRecording.Frames)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        ReplayFrame(accurateSpectrum, controller, frame, continuousReplay, cancellationToken);
                    }
                }

                // Cleared before the extra frames so that they run without recorded input.
                accurateSpectrum.ExecutionController = null;

                if (extraEndFrames > 0)
                {
                    for (var i = 0; i < extraEndFrames; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        spectrum.ExecuteFrame();
                    }
                }
            }
        }
        finally
        {
            accurateSpectrum.ExecutionController = null;
        }
    }

    private static void ReplayFrame(
        AccurateZXSpectrum spectrum,
        RzxReplayController controller,
        RzxInputFrame frame,
        bool continuousReplay,
        CancellationToken cancellationToken)
    {
        controller.BeginFrame(frame);

        var elapsedTStates = 0UL;
        // The condition is checked before each T-state, so a frame whose end condition already
        // holds runs nothing.
        while (ShouldContinueFrame(spectrum, controller, continuousReplay))
        {
            cancellationToken.ThrowIfCancellationRequested();
            _ = spectrum.Run(1);
            elapsedTStates++;

            // The check follows the increment, so the exception is thrown right after the 139777th
            // run within one frame.
            if (elapsedTStates > MaximumTStatesPerFrame)
            {
                throw new InvalidDataException("RZX replay did not reach the frame fetch count within the expected time.");
            }
        }

        controller.EndFrame();

        // Only non-continuous replay calls StartFrame after each recorded frame, tying the
        // machine's frames to the recorded ones.
        if (!continuousReplay)
        {
            spectrum.StartFrame();
        }
    }

    private static bool ShouldContinueFrame(AccurateZXSpectrum spectrum, RzxReplayController controller, bool continuousReplay)
    {
        if (!continuousReplay)
        {
            // Runs on until the fetch target is reached and the CPU sits on an instruction
            // boundary, so a frame never ends mid-instruction.
            return !controller.HasReachedFrameFetchCount || !spectrum.Z80.IsAtInstructionBoundary;
        }

        // Continuous replay waits instead until the fetch target is reached and every recorded
        // input byte has been read.
        return !controller.HasReachedFrameFetchCount || !controller.HasConsumedFrameInput;
    }
}
