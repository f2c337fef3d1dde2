/*
 * Writes mono 16-bit PCM WAV data to a stream that must be seekable. Start writes a zeroed 44-byte
 * placeholder header. WriteSample buffers little-endian samples and flushes when the buffer fills.
 * Stop flushes the remainder, then seeks back to write the real header with the final sizes. Start
 * must come before WriteSample. Dispose calls Stop and closes the stream unless leaveOpen was set.
 */
using System.Buffers.Binary;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Audio.Wav;

public sealed class WavRecorder : ISoundRecorder, IDisposable
{
    private const int HeaderSize = 44;
    private const int BitsPerSample = 16;
    private const int Channels = 1;
    private const int BufferSamples = 4096;

    private readonly Stream stream;
    private readonly bool leaveOpen;

    private int sampleRate;
    private byte[]? buffer;
    private int bufferPosition;
    private long dataByteCount;

    public WavRecorder(Stream stream, bool leaveOpen = false)
    {
        this.stream = stream;
        this.leaveOpen = leaveOpen;
    }

    public WavRecorder(string path)
        : this(File.Create(path), leaveOpen: false)
    {
    }

    public void Start(int sampleRate)
    {
        this.sampleRate = sampleRate;
        // 4096 samples at 2 bytes each is an 8192-byte buffer.
        buffer = new byte[BufferSamples * BitsPerSample / 8];
        bufferPosition = 0;
        dataByteCount = 0;

        // The zeros reserve room that WriteHeader later overwrites once the data length is known.
        Span<byte> placeholder = stackalloc byte[HeaderSize];
        placeholder.Clear();
        stream.Write(placeholder);
    }

    public void WriteSample(double sample)
    {
        if (buffer == null)
        {
            throw new InvalidOperationException("The recorder has not been started.");
        }

        var clamped = Math.Clamp(sample, -1.0, 1.0);
        // Scaling maps 1.0 to 32767 and -1.0 to -32767. The cast truncates, so 0.5 gives 16383.
        var value = (short)(clamped * short.MaxValue);
        System.Buffers.Binary.BinaryPrimitives.WriteInt16LittleEndian(buffer.AsSpan(bufferPosition), value);
        bufferPosition += 2;

        // The buffer length is even and each sample takes 2 bytes, so a write never runs past the
        // end.
        if (bufferPosition >= buffer.Length)
        {
            Flush();
        }
    }

    public void Stop()
    {
        // Calling Stop before Start or a second time does nothing, so Dispose after Stop does not
        // rewrite the header.
        if (buffer == null)
        {
            return;
        }

        if (bufferPosition > 0)
        {
            Flush();
        }

        WriteHeader();
        buffer = null;
    }

    public void Dispose()
    {
        Stop();

        if (!leaveOpen)
        {
            stream.Dispose();
        }
    }

    private void Flush()
    {
        stream.Write(buffer!, 0, bufferPosition);
        dataByteCount += bufferPosition;
        bufferPosition = 0;
    }

    private void WriteHeader()
    {
        // One channel of 16 bits gives 2 bytes per frame. At 44,100 Hz the byte rate is 88,200.
        var blockAlign = Channels * BitsPerSample / 8;
        var byteRate = sampleRate * blockAlign;

        Span<byte> header = stackalloc byte[HeaderSize];
        "RIFF"u8.CopyTo(header);
        // The RIFF size counts everything after its first 8 bytes: 36 header bytes plus the data.
        // For example, 8192 data bytes give 8228.
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(header[4..], (int)(36 + dataByteCount));
        "WAVE"u8.CopyTo(header[8..]);
        "fmt "u8.CopyTo(header[12..]);
        // A format chunk of length 16 with format code 1 marks uncompressed PCM.
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(header[16..], 16);
        System.Buffers.Binary.BinaryPrimitives.WriteInt16LittleEndian(header[20..], 1);
        System.Buffers.Binary.BinaryPrimitives.WriteInt16LittleEndian(header[22..], Channels);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(header[24..], sampleRate);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(header[28..], byteRate);
        System.Buffers.Binary.BinaryPrimitives.WriteInt16LittleEndian(header[32..], (short)blockAlign);
        System.Buffers.Binary.BinaryPrimitives.WriteInt16LittleEndian(header[34..], BitsPerSample);
        "data"u8.CopyTo(header[36..]);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(header[40..], (int)dataByteCount);

        stream.Seek(0, SeekOrigin.Begin);
        stream.Write(header);
        // Returning to the end leaves the stream positioned for any further appends.
        stream.Seek(0, SeekOrigin.End);
    }
}
