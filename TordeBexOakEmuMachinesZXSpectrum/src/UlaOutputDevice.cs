/*
 * Handles writes to even ports. The low three bits of the value become the border colour passed to
 * the supplied callback, and bit 4 sets the beeper's next state. Writing 0x12 gives colour 2 and
 * sets that state to true.
 */
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum;

public sealed class UlaOutputDevice : OutputDevice
{
    private readonly ZXSpectrum spectrum;
    private readonly Action<Colour> applyBorder;

    public UlaOutputDevice(ZXSpectrum spectrum, Action<Colour> applyBorder)
    {
        this.spectrum = spectrum;
        this.applyBorder = applyBorder;
    }

    public override bool CanHandle(ushort port)
    {
        // ULA uses only even ports.
        return (port & 1) == 0;
    }

    public override void Write(ushort port, byte value)
    {
        // Bits 0-2 Set the border colour.
        var colour = (byte)(value & 0b_111);
        // The byte is reinterpreted as a Colour without a range check, and the mask keeps it
        // within 0 to 7.
        applyBorder(Unsafe.As<byte, Colour>(ref colour));

        // Bit 4 Write to tape and speaker.
        var ear = (value & 0b_1_0000) != 0;
        spectrum.Beeper.NextState = ear;
    }
}
