/*
 * Feeds recorded RZX input back to an Accurate Spectrum one frame at a time. BeginFrame loads a
 * frame's fetch target and input bytes. While a frame is active, each opcode fetch is counted and
 * each port read is answered from the list in order. EndFrame checks that exactly the recorded
 * fetches and reads happened, then clears the frame. Any mismatch throws, as does a fetch or port
 * read with no active frame, so divergence from the recording shows at once.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

internal sealed class RzxReplayController : AccurateZXSpectrumExecutionController
{
    private IReadOnlyList<byte>? inputReads;
    private IReadOnlyList<byte>? previousInputReads;

    private int inputReadIndex;
    private int fetchCount;
    private int targetFetchCount;
    private bool frameActive;

    public int FetchCount => fetchCount;

    /// <summary>
    /// Both properties are false whenever no frame is active.
    /// </summary>
    public bool HasReachedFrameFetchCount => frameActive && fetchCount >= targetFetchCount;

    public bool HasConsumedFrameInput => frameActive && inputReads is not null && inputReadIndex == inputReads.Count;

    public void BeginFrame(RzxInputFrame frame)
    {
        ArgumentNullException.ThrowIfNull(frame);

        if (frameActive)
        {
            throw new InvalidOperationException("Cannot begin an RZX frame while another frame is active.");
        }

        // A repeating frame reuses the list of the last frame that carried its own reads, so a
        // chain of repeats all points to one list. A repeat as the first frame throws.
        inputReads = frame.RepeatsPreviousInputReads
            ? previousInputReads ?? throw new InvalidDataException("RZX frame repeats previous input reads, but there is no previous frame.")
            : frame.InputReads;

        // Only frames with their own data replace the list that later repeats will use.
        if (!frame.RepeatsPreviousInputReads)
        {
            previousInputReads = inputReads;
        }

        inputReadIndex = 0;
        fetchCount = 0;
        targetFetchCount = frame.FetchCount;
        frameActive = true;
    }

    public void EndFrame()
    {
        EnsureFrameActive();

        if (fetchCount != targetFetchCount)
        {
            throw new InvalidDataException($"RZX frame ended after {fetchCount} opcode fetches instead of {targetFetchCount}.");
        }

        if (inputReadIndex != inputReads!.Count)
        {
            throw new InvalidDataException($"RZX frame consumed {inputReadIndex} input reads instead of {inputReads.Count}.");
        }

        inputReads = null;
        inputReadIndex = 0;
        fetchCount = 0;
        targetFetchCount = 0;
        frameActive = false;
    }

    public override void OnOpcodeRead(ushort address, byte opcode)
    {
        EnsureFrameActive();

        // A fetch beyond the target throws before counting, so the emulator cannot run past the
        // frame's recorded length.
        if (fetchCount == targetFetchCount)
        {
            throw new InvalidDataException(
                $"RZX replay exceeded the frame opcode fetch count after consuming {inputReadIndex} of {inputReads!.Count} input reads.");
        }

        fetchCount++;
    }

    public override bool TryRead(ushort port, AccurateZXSpectrumIOReadKind kind, out byte value)
    {
        if (kind != AccurateZXSpectrumIOReadKind.Port)
        {
            // Non-port reads return false and are not taken from the recording; they also need no
            // active frame.
            value = 0;
            return false;
        }

        EnsureFrameActive();

        // Running out of recorded bytes throws instead of falling back to a live value.
        if (inputReadIndex == inputReads!.Count)
        {
            throw new InvalidDataException("RZX replay has no recorded input byte for the port read.");
        }

        value = inputReads![inputReadIndex];
        inputReadIndex++;
        return true;
    }

    private void EnsureFrameActive()
    {
        if (!frameActive)
        {
            throw new InvalidOperationException("No RZX frame is active.");
        }
    }
}
