using TordeBex.BinaryPrimitives;
using TordeBex.OakEmu.Cpus.Z80;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum;

public sealed class UlaInputDevice : InputDevice
{
    private ZXSpectrum spectrum;

    public UlaInputDevice(ZXSpectrum spectrum)
    {
        this.spectrum = spectrum;
    }

    public override bool CanHandle(ushort port)
    {
        // ULA uses only even ports.
        return (port & 1) == 0;
    }

    public override byte Read(ushort port)
    {
        var fromKeyboard = ReadKeyboard(port);
        // Bit 6 mirrors the tape signal whether or not any key row is selected.
        return spectrum.TapePlayer.Signal
            ? fromKeyboard.SetBit(6)
            : fromKeyboard.ResetBit(6); // 0 bits indicate key pressed and also close to low tape signal.
    }

    private byte ReadKeyboard(ushort port)
    {
        var pressed = spectrum.Keyboard.Pressed;
        if (pressed == Keys.None)
        {
            // With no keys held every row reads as released, so the high port byte need not be
            // decoded.
            return 0xFF;
        }

        // Keys are read bit by bit (so that multiple rows of keys can be held down). Any key that is part of a matching
        // address line is included in the return value.
        // 0xFE: A8
        // 0xFD: A9
        // 0xFB: A10
        // 0xF7: A11
        // 0xEF: A12
        // 0xDF: A13
        // 0xBF: A14
        // 0x7F: A15
        var high = port.MostSignificantByte();
        var value = 0;
        // Several address lines may be low at once; the rows are ORed together, so a key held in
        // any selected row clears its bit.
        if ((high & 0x01) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.Shift, Keys.Z, Keys.X, Keys.C, Keys.V);
        }
        if ((high & 0x02) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.A, Keys.S, Keys.D, Keys.F, Keys.G);
        }
        if ((high & 0x04) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.Q, Keys.W, Keys.E, Keys.R, Keys.T);
        }
        if ((high & 0x08) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5);
        }
        if ((high & 0x10) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.D0, Keys.D9, Keys.D8, Keys.D7, Keys.D6);
        }
        if ((high & 0x20) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.P, Keys.O, Keys.I, Keys.U, Keys.Y);
        }
        if ((high & 0x40) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.Enter, Keys.L, Keys.K, Keys.J, Keys.H);
        }
        if ((high & 0x80) == 0)
        {
            value |= GetValueForKeys(pressed, Keys.Space, Keys.SymbolShift, Keys.M, Keys.N, Keys.B);
        }

        // Inverted because the hardware is active low: a held key reads as 0. Bits 5 and 7 end up
        // set because value only uses bits 0-4.
        return (byte)~value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte GetValueForKeys(
        Keys pressed,
        Keys bit0,
        Keys bit1,
        Keys bit2,
        Keys bit3,
        Keys bit4)
    {
        var value = 0;
        // bit0 is the key nearest the row's edge; e.g. with Z held in the Shift row the result is
        // 0b_00010.
        if ((pressed & bit0) != 0)
        {
            value |= 0b_00001;
        }
        if ((pressed & bit1) != 0)
        {
            value |= 0b_00010;
        }
        if ((pressed & bit2) != 0)
        {
            value |= 0b_00100;
        }
        if ((pressed & bit3) != 0)
        {
            value |= 0b_01000;
        }
        if ((pressed & bit4) != 0)
        {
            value |= 0b_10000;
        }

        return (byte)value;
    }
}
