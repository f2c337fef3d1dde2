/*
 * Implements the Z80 instructions in the consecutive opcode block from LD (HL),H to XOR D as
 * static handlers. Each handler takes the emulator and a bus handler passed by ref, so a struct or
 * ref struct handler keeps whatever it changes. Register loads copy bytes directly; the (HL) forms
 * put HL in the address field and call OnActionRequired with MemoryWrite or MemoryRead, and reads
 * take the fetched byte back from the data field afterward. Arithmetic and logic handlers compute
 * in int so a carry or borrow shows above bit 7, store the low byte in A, then build the byte for
 * F from scratch: carry bit 0, subtract bit 1, parity/overflow bit 2, bits 3 and 5 copied from the
 * result, half carry bit 4, zero bit 6, sign bit 7. Every handler returns CompleteInstruction,
 * passing true exactly when it rewrote F and 3 exactly when it used the bus, else false and 0.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Stores H at the address in HL. Both address and data are filled in before the call because
    /// the handler receives them as arguments rather than reading them later; F is left alone, so
    /// false is passed, together with 3 as in every bus-using handler in this block.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_HL_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.H;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 3);
    }

    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_HL_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.L;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Sets halted and moves nextSequenceStep to 5, both before CompleteInstruction runs so that
    /// call already sees them changed. No bus request is raised and neither A nor F is touched,
    /// which is why this is the one handler outside the plain register loads that passes false and
    /// 0.
    /// </summary>
    private static int HALT<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.halted = true;
        emulator.nextSequenceStep = 5;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Same write path as LD (HL),H but with A as the data byte; F is not changed.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_HL_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.A;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Plain register copy: A takes B, B keeps its value, no flags are rebuilt and the bus is not
    /// used, hence false and 0.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies C into A with no flag or bus effect.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies D into A with no flag or bus effect.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies E into A with no flag or bus effect.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies H into A with no flag or bus effect.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A = emulator.H;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies L into A with no flag or bus effect.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A = emulator.L;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Loads A from the byte at HL, leaving F alone.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        // The data passed in is whatever the field held before; the code treats emulator.data
        // after this call as the byte read from HL, so the call must leave it there before the
        // next line copies it into A.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A = emulator.data;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Copying A into itself changes nothing, so only CompleteInstruction is called, with false and
    /// 0 like the other register loads.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int LD_A_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Adds B to A. Worked through A = 0x7F, B = 0x01: result 0x80, so F becomes sign 0x80 |
    /// overflow 4 | half carry 16 = 0x94, with carry and zero clear.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.B;
        // Both operands are bytes, so the int sum is at most 0x1FE and bit 8 alone holds the carry
        // out.
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        // 168 keeps bits 7, 5 and 3 of the result; for 0x80 only bit 7 survives.
        var flags = result & 168;
        // Carry is bit 8 of the int sum; 0x80 has none, 0x100 would give 1.
        flags |= result >> 8 & 1;
        // Overflow needs both operands to differ in bit 7 from the result: (0x80^0x7F)=0xFF and
        // (0x80^0x01)=0x81 share bit 7, and 128 shifted right by 5 lands on bit 2 as 4.
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        // XOR of both operands and the sum leaves the carry that entered each bit; bit 4 is the
        // half carry, here 0x7F^0x01^0x80=0xFE giving 16.
        flags |= (operand1 ^ operand2 ^ result) & 16;
        // Zero is tested on the stored byte, not the int sum, so a sum of 0x100 still counts as
        // zero; the bool becomes 1 or 0 and moves to bit 6 as 64.
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds C to A. Traced with A = 0xFF, C = 0x01: sum 0x100, A becomes 0, bits 7/5/3 are 0, carry
    /// 1, overflow 0 because bit 7 of (0x1FF &amp; 0x101) is clear, half carry 16, zero 64, so F =
    /// 0x51.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.C;
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds D to A. With A = 0x80 and D = 0x80 the sum is 0x100: A is 0, carry 1, overflow 4 since
    /// both operands were negative and the byte result is not, half carry 0 because 0x80^0x80^0x100
    /// has bit 4 clear, zero 64, giving F = 0x45.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.D;
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds E to A. For 0x0A + 0x06 = 0x10 the half carry is set (0x0A^0x06^0x10 = 0x1C has bit 4)
    /// while carry, overflow, sign and zero stay clear, so F = 0x10 even though no bit 3 or 5
    /// appears in the result.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.E;
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds H to A. A sum of 0x28 shows bits 5 and 3 passing straight through the 168 mask: F =
    /// 0x28 with every other bit clear.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.H;
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds L to A. 0x40 + 0x40 = 0x80 turns two positive operands into a negative byte, so F =
    /// sign 0x80 | overflow 4 = 0x84, with no half carry because bit 4 of 0x40^0x40^0x80 is clear.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.L;
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds the byte at HL to A, reading it through the bus first; F is rebuilt and 3 is passed
    /// because of the read.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        // As in LD A,(HL), the sum below uses emulator.data as left by this call, so the read has
        // to complete before the addition runs.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var operand1 = emulator.A;
        var operand2 = emulator.data;
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Doubles A. Because both operands are equal, the half-carry term reduces to bit 4 of the int
    /// sum and the overflow term to bit 7 of (sum ^ A). With A = 0x88: sum 0x110, A = 0x10, carry
    /// 1, overflow 4, half carry 16, so F = 0x15.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADD_A_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.A;
        var result = operand1 + operand2;
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds B and the old carry to A. With carry 1, A = 0x0F, B = 0x00: sum 0x10, and the carry-in
    /// counts toward the half carry because it is part of the sum that is XORed, so F = 0x10.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.B;
        // Bit 0 of F is read here, before F is overwritten below; reversing the two steps would
        // add the new carry instead of the incoming one.
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds C plus carry to A. With A = 0xFF, C = 0x00 and carry 1 the sum is 0x100: A = 0, carry
    /// 1, half carry 16, zero 64, overflow 0, so F = 0x51.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.C;
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds D plus carry to A. A = 0x7F, D = 0x00 and carry 1 give 0x80: overflow 4 is set even
    /// though D is zero, because the carry-in is inside the sum; with sign and half carry F = 0x94.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.D;
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds E plus carry to A. The largest input, 0xFF + 0xFF + 1 = 0x1FF, still fits in nine bits,
    /// so bit 8 is the only carry: A = 0xFF, F = 0xA8 | 16 | 1 = 0xB9, with overflow clear.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.E;
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds H plus carry to A; with carry clear it gives the same A and F as ADD A,H, for example
    /// 0x12 + 0x34 = 0x46 with F = 0.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.H;
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds L plus carry to A, reading bit 0 of F before rebuilding it as in the other ADC
    /// handlers.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.L;
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Adds the byte at HL plus carry to A; the bus read comes first, then the carry is taken from
    /// F.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var operand1 = emulator.A;
        var operand2 = emulator.data;
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Doubles A and adds carry. With A = 0x80 and carry 1: sum 0x101, A = 0x01, carry 1, overflow
    /// 4, half carry 0, F = 0x05.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int ADC_A_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.A;
        var result = operand1 + operand2 + (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = result & 168;
        flags |= result >> 8 & 1;
        flags |= ((result ^ operand1) & (result ^ operand2) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts B from A. The int difference can be negative; with A = 0x10, B = 0x20 it is -16, A
    /// stores 0xF0 and F becomes subtract 2 | 0xA0 | borrow 1 = 0xA3.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.B;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        // Bit 1 is set by every handler in the subtraction group and by none of the additions.
        var flags = 2;
        // For a negative difference the low byte of the int is two's complement, so -16 masks as
        // 0xF0 & 168 = 0xA0, matching the stored byte.
        flags |= result & 168;
        // The right shift of a negative int keeps the sign, so any difference from -256 to -1
        // yields -1 here and bit 0 becomes the borrow; non-negative differences up to 255 give 0.
        flags |= result >> 8 & 1;
        // Overflow for subtraction needs operands of different sign and a result whose bit 7
        // differs from A's; it lands on bit 2 as 4.
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts C from A. 0x80 - 0x01 = 0x7F crosses from negative to positive, so overflow is
    /// set; F = 0x28 | 16 | 4 | 2 = 0x3E.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.C;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts D from A. Equal values give 0, so F = subtract 2 | zero 64 = 0x42.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.D;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts E from A. 0x10 - 0x01 = 0x0F borrows from bit 4, so F = 2 | 0x08 | half carry 16 =
    /// 0x1A with no full borrow.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.E;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts H from A. 0x00 - 0xFF = -255 stores 0x01 and sets borrow and half carry; overflow
    /// stays clear because bit 7 of the result XOR A is clear, so F = 0x13.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.H;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts L from A. A difference that needs no borrow, such as 0x05 - 0x03 = 0x02, leaves
    /// only bit 1 set: F = 0x02.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.L;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts the byte at HL from A after reading it over the bus, then passes 3.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var operand1 = emulator.A;
        var operand2 = emulator.data;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Subtracting A from itself always gives 0, so A ends at 0 and F at 0x42 whatever A held.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SUB_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.A;
        var result = operand1 - operand2;
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts B and the old carry from A. With A = 0x00, B = 0x00 and carry 1 the difference is
    /// -1: A = 0xFF, F = 2 | 0xA8 | 16 | 1 = 0xBB.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.B;
        // The borrow-in is taken from bit 0 of F before F is replaced below.
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts C plus carry from A. A = 0x80, C = 0x00, carry 1 gives 0x7F, so the carry alone
    /// causes overflow: F = 0x3E.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.C;
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts D plus carry from A. A = 0x01, D = 0x00, carry 1 gives exactly 0, so F = 0x42.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.D;
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts E plus carry from A. The lowest case, 0x00 - 0xFF - 1 = -256, stores 0 and still
    /// sets borrow via the shift, so F = 2 | 1 | 16 | 64 = 0x53.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.E;
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts H plus carry from A; with carry clear A and F match SUB H.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.H;
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts L plus carry from A, reading the carry before F is rebuilt.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.L;
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Subtracts the byte at HL plus carry from A after the bus read, then passes 3.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var operand1 = emulator.A;
        var operand2 = emulator.data;
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// With both operands equal only the carry decides the result: carry 0 leaves A = 0 and F =
    /// 0x42, carry 1 gives A = 0xFF and F = 0xBB.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int SBC_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var operand1 = emulator.A;
        var operand2 = emulator.A;
        var result = operand1 - operand2 - (emulator.F & 1);
        emulator.A = (byte)result;

        var flags = 2;
        flags |= result & 168;
        flags |= result >> 8 & 1;
        flags |= ((operand1 ^ operand2) & (result ^ operand1) & 128) >> 5;
        flags |= (operand1 ^ operand2 ^ result) & 16;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Masks A with B and rebuilds F from A alone. With A = 0xF0, B = 0x3C the result 0x30 gives F
    /// = 16 | 0x20 | parity 4 = 0x34.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A &= emulator.B;

        // Starting at 16 sets bit 4 for every AND and leaves bits 0 and 1 clear, since nothing
        // below sets them.
        var flags = 16;
        flags |= emulator.A & 168;
        // PopCount of an even count has bit 0 clear, so its complement has bit 0 set and bit 2
        // marks even parity; 0x30 has two set bits and gets 4.
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Masks A with C. 0x0F &amp; 0xF0 = 0 has zero set bits, which count as even, so F = 16 | 4 |
    /// 64 = 0x54.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A &= emulator.C;

        var flags = 16;
        flags |= emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Masks A with D. 0x81 &amp; 0xFF = 0x81 keeps the sign bit and has two set bits: F = 0x80 |
    /// 16 | 4 = 0x94.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A &= emulator.D;

        var flags = 16;
        flags |= emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Masks A with E. A result of 0x07 has three set bits, so parity stays clear and F = 0x10.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A &= emulator.E;

        var flags = 16;
        flags |= emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Masks A with H; flags follow the same rules as AND B.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A &= emulator.H;

        var flags = 16;
        flags |= emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Masks A with L; flags follow the same rules as AND B.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A &= emulator.L;

        var flags = 16;
        flags |= emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Masks A with the byte read from HL, then sets flags as for the register forms and passes 3.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.address = emulator.HL;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A &= emulator.data;

        var flags = 16;
        flags |= emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// A &amp; A equals A, so A is not assigned and only F is rebuilt. For A = 0x03: two set bits
    /// give parity 4, so F = 0x14.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int AND_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        var flags = 16;
        flags |= emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XORs B into A. Unlike AND, flags start from A &amp; 168 with no preset, so bits 0, 1 and 4
    /// are always clear. Equal values give 0 and F = 64 | 4 = 0x44.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int XOR_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A ^= emulator.B;

        var flags = emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XORs C into A. 0xFF ^ 0x00 = 0xFF has eight set bits, an even count, so F = 0xA8 | 4 = 0xAC.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int XOR_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A ^= emulator.C;

        var flags = emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XORs D into A. A result of 0x01 has one set bit and no sign, zero or copied bits, so F =
    /// 0x00.
    /// </summary>
    [SuppressMessage("IDE", "CA1822:Mark members as static")]
    private static int XOR_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.A ^= emulator.D;

        var flags = emulator.A & 168;
        flags |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
}
