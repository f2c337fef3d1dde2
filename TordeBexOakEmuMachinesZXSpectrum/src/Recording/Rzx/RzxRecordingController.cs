/*
 * While installed on an Accurate Spectrum, counts opcode fetches and collects the values of port
 * reads for the current RZX frame. EndFrame packs both into an RzxInputFrame and resets the
 * counters for the next frame.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;

internal sealed class RzxRecordingController : AccurateZXSpectrumExecutionController
{
    private readonly List<byte> inputReads = [];
    private int fetchCount;

    public int FetchCount => fetchCount;

    public IReadOnlyList<byte> InputReads => inputReads;

    public void StartFrame()
    {
        fetchCount = 0;
        inputReads.Clear();
    }

    public RzxInputFrame EndFrame()
    {
        // The checked cast guards the narrowing, but OnOpcodeRead already stops the count at
        // 65535.
        var frame = new RzxInputFrame(checked((ushort)fetchCount), inputReads.ToArray());
        StartFrame();
        return frame;
    }

    public override void OnOpcodeRead(ushort address, byte opcode)
    {
        // The count is stored as a ushort, so the 65536th fetch throws before incrementing.
        if (fetchCount == ushort.MaxValue)
        {
            throw new InvalidOperationException("RZX frames cannot contain more than 65535 opcode fetches.");
        }

        fetchCount++;
    }

    public override void OnRead(ushort port, AccurateZXSpectrumIOReadKind kind, byte value)
    {
        // Only reads of kind Port are recorded; all other kinds are ignored.
        if (kind != AccurateZXSpectrumIOReadKind.Port)
        {
            return;
        }

        // A frame holds at most 65534 values; the 65535th read throws.
        if (inputReads.Count == ushort.MaxValue - 1)
        {
            throw new InvalidOperationException("RZX frames cannot contain more than 65534 input reads.");
        }

        inputReads.Add(value);
    }
}
