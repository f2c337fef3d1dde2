using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Recording;

/// <summary>
///     Represents a change in recording state.
/// </summary>
/// <remarks>
///     The encoding is as follows:
///
///     - 24-bits frame delta; and
///     - 40-bits keys.
/// </remarks>
public readonly struct RecordingDelta
{
    /// <summary>
    /// Keys take the low 40 bits and the frame delta the high 24 bits, so a frame delta must fit in
    /// 24 bits or its upper bits are lost.
    /// </summary>
    public RecordingDelta(int frameDelta, Keys keys) => Value = Unsafe.As<Keys, ulong>(ref keys) | ((ulong)frameDelta << 40);

    internal RecordingDelta(ulong value) => Value = value;

    internal ulong Value { get; }

    public int FrameDelta => (int)(Value >> 40);

    public Keys Keys
    {
        get
        {
            var value = Value & 0xFFFFFFFFFF;
            return Unsafe.As<ulong, Keys>(ref value);
        }
    }
}
