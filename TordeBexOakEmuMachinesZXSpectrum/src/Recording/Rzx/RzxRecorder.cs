/*
 * Records a running Accurate Spectrum into an RZX file. The constructor advances the machine to an
 * instruction boundary, snapshots it with this emulator's serializer, and installs an
 * RzxRecordingController that counts fetches and logs port reads. Each CompleteFrame realigns to a
 * boundary and closes the controller's frame into the list. Stop detaches the controller and
 * assembles the creator, snapshot and input blocks. Stop or Dispose must be called to detach the
 * controller, because the constructor refuses a machine that already has one.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;
using TordeBex.OakEmu.Serialization;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

public sealed class RzxRecorder : IDisposable
{
    private const string DefaultCreator = "OakEmu";
    /// <summary>
    /// Alignment gives up after one frame's worth of single-T-state runs.
    /// </summary>
    private const ulong MaximumSnapshotAlignmentTStates = ZXSpectrum.TStatesPerFrame;

    private readonly RzxRecordingController controller = new();
    private readonly List<RzxInputFrame> frames = [];
    private readonly AccurateZXSpectrum spectrum;
    private readonly RzxCreatorBlock creatorBlock;
    private readonly RzxSnapshotBlock snapshotBlock;

    private bool stopped;

    public RzxRecorder(ZXSpectrum spectrum, string creator = DefaultCreator, ushort majorVersion = 1, ushort minorVersion = 0)
    {
        ArgumentNullException.ThrowIfNull(spectrum);

        this.spectrum = spectrum as AccurateZXSpectrum ??
                        throw new NotSupportedException("RZX recording is only supported by the Accurate emulator.");
        if (this.spectrum.ExecutionController != null)
        {
            throw new InvalidOperationException("The Accurate emulator already has an active execution controller.");
        }

        creatorBlock = new RzxCreatorBlock(creator, majorVersion, minorVersion);

        // Alignment runs before serialization, so the snapshot starts on an instruction boundary,
        // which is where fetch counting begins.
        AdvanceToSnapshotBoundary();
        snapshotBlock = new RzxSnapshotBlock(RzxExtensions.OakEmuSnapshotExtension, BinarySerializer.Serialize(spectrum));

        // The controller is reset before it is installed, so the first frame counts from the
        // snapshot point.
        controller.StartFrame();
        this.spectrum.ExecutionController = controller;
    }

    public int Frames => frames.Count;

    public bool AlignedSnapshotBoundary => spectrum.Z80.IsAtInstructionBoundary;

    public void CompleteFrame()
    {
        ValidateNotStopped();

        // Frames are cut only at instruction boundaries. The controller is still installed while
        // aligning, so fetches and reads made here count toward the frame being closed.
        AdvanceToSnapshotBoundary();
        frames.Add(controller.EndFrame());
    }

    public RzxFile Stop()
    {
        ValidateNotStopped();

        stopped = true;
        // After Stop the emulator runs without recording. A second Stop, or CompleteFrame, throws
        // ObjectDisposedException.
        spectrum.ExecutionController = null;

        RzxBlock[] blocks =
        [
            creatorBlock,
            snapshotBlock,
            new RzxInputRecordingBlock(frames)
        ];

        return new RzxFile(blocks);
    }

    public void Dispose()
    {
        // Dispose after Stop does nothing, and it never builds a file.
        if (!stopped)
        {
            stopped = true;
            spectrum.ExecutionController = null;
        }
    }

    private void ValidateNotStopped()
    {
        if (stopped)
        {
            throw new ObjectDisposedException(nameof(RzxRecorder));
        }
    }

    private void AdvanceToSnapshotBoundary()
    {
        // The boundary is checked before each one-T-state run, so a machine that is already
        // aligned runs nothing.
        for (var elapsed = 0UL; elapsed < MaximumSnapshotAlignmentTStates; elapsed++)
        {
            if (spectrum.Z80.IsAtInstructionBoundary)
            {
                return;
            }

            _ = spectrum.Run(1);
        }

        throw new InvalidOperationException("Could not align the Accurate emulator to an instruction boundary for RZX recording.");
    }
}
