/*
 * Runs a group of opcodes that follow the IX prefix: register copies among A, B, C, D, E, IXH and
 * IXL, loads and stores through IX plus a signed displacement, a halt, and 8-bit ADD, ADC, SUB and
 * SBC into A. Every handler first sets opcodeStepTable back to OpcodeStepTableNoPrefix, then does
 * its work, and finishes with CompleteInstruction. Memory traffic goes through
 * handler.OnActionRequired, using the emulator's address and data fields. The indexed forms read a
 * displacement byte at PC, advance PC, and keep the effective address in WZ. The arithmetic
 * handlers build the whole flags byte from the int result before it is cut down to a byte.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// A cycle accurate Zilog Z80 emulator.
/// </summary>
public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Copies B into IXL and leaves F untouched. The call to CompleteInstruction passes false and
    /// 0, the pair every register-only move in this file uses.
    /// </summary>
    private static int LD_IXL_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        // Switching back to the unprefixed table first means the prefix applies to this one opcode
        // only. Without this step, the next opcode would be looked up in whatever table is still
        // active.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL = emulator.B;

        // Passes false here, as every handler in this file that does not write F does. The
        // arithmetic handlers below pass true.
        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Same shape as the B form, with C as the source byte.
    /// </summary>
    private static int LD_IXL_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL = emulator.C;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Same shape as the B form, with D as the source byte.
    /// </summary>
    private static int LD_IXL_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL = emulator.D;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Same shape as the B form, with E as the source byte.
    /// </summary>
    private static int LD_IXL_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL = emulator.E;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Copies IXH into IXL, so both hold the same byte afterwards. F is left as it was.
    /// </summary>
    private static int LD_IXL_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL = emulator.IXH;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Source and target are the same register, so no register is written. Only the table reset and
    /// completion take place.
    /// </summary>
    private static int LD_IXL_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Loads plain L, not IXL, from memory at IX plus a signed displacement. Here IX only shapes
    /// the address; the target register is unaffected by the prefix.
    /// </summary>
    private static int LD_L_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        // The displacement byte sits at PC. The address is captured before PC is advanced, so PC
        // ends up pointing past the operand.
        emulator.address = emulator.PC;
        emulator.PC++;
        // Whatever byte is in data after this read is taken as the displacement.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The sbyte cast makes the displacement signed, from -128 to 127. For example, IX = 0x0001
        // with data 0xFE gives 1 + (-2) = -1, which the ushort cast wraps to 0xFFFF. WZ keeps this
        // effective address after the instruction ends.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        // The second read fetches the operand from the effective address into data, replacing the
        // displacement, which is no longer needed.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.L = emulator.data;

        // Passes 11 as the second argument, which every indexed-memory handler here does;
        // register-only forms pass 0.
        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Copies A into IXL without touching F.
    /// </summary>
    private static int LD_IXL_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.IXL = emulator.A;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Stores B at IX plus a signed displacement. It does one read for the displacement and one
    /// write for the value, and F is left alone.
    /// </summary>
    private static int LD_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        // data is loaded with B only after the WZ computation has used the displacement held in
        // data. Doing it earlier would put B in place of the displacement.
        emulator.data = emulator.B;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Same sequence as the B store, with C as the byte written.
    /// </summary>
    private static int LD_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.C;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Same sequence as the B store, with D as the byte written.
    /// </summary>
    private static int LD_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.D;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Same sequence as the B store, with E as the byte written.
    /// </summary>
    private static int LD_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.E;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Writes plain H, not IXH, to the indexed address. The index register only forms the address.
    /// </summary>
    private static int LD_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.H;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Writes plain L, not IXL, to the indexed address, using the same read-then-write sequence as
    /// the other stores.
    /// </summary>
    private static int LD_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.L;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Sets halted and sets nextSequenceStep to 5. It makes no bus request and does not change PC
    /// or F here.
    /// </summary>
    private static int HALT_DD_76<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.halted = true;
        emulator.nextSequenceStep = 5;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Stores A at IX plus a signed displacement, in the same read-then-write order as the other
    /// indexed stores.
    /// </summary>
    private static int LD_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.A;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Copies B into A. F is not written, so flags left by an earlier instruction survive this
    /// move.
    /// </summary>
    private static int LD_A_B_DD_78<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A = emulator.B;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Copies C into A, leaving F as it was.
    /// </summary>
    private static int LD_A_C_DD_79<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A = emulator.C;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Copies D into A, leaving F as it was.
    /// </summary>
    private static int LD_A_D_DD_7A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A = emulator.D;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Copies E into A, leaving F as it was.
    /// </summary>
    private static int LD_A_E_DD_7B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A = emulator.E;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Copies IXH into A with no flag change.
    /// </summary>
    private static int LD_A_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A = emulator.IXH;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Copies IXL into A with no flag change.
    /// </summary>
    private static int LD_A_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.A = emulator.IXL;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Reads the byte at IX plus a signed displacement into A. The fetch order matches the L load
    /// above, and F is not written.
    /// </summary>
    private static int LD_A_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    /// <summary>
    /// Source and target are both A, so only the table reset happens before completion.
    /// </summary>
    private static int LD_A_A_DD_7F<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        return emulator.CompleteInstruction(false, 0);
    }
    /// <summary>
    /// Adds B to A and rebuilds every flag from the sum.
    /// </summary>
    private static int ADD_A_B_DD_80<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.B;
        // The sum is kept as an int so that bit 8 still holds the carry out. For example, 0xFF +
        // 0x01 = 0x100, so A becomes 0x00 and bit 8 supplies the carry.
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        // Sign and the two undocumented bits are copied from result at their own positions, and
        // bit 8 shifted down gives the carry. Overflow is set when the result's sign differs from
        // the signs of both addends; bit 7 shifted right by 5 lands on bit 2. Bit 4 of addend1 ^
        // addend2 ^ result is the carry into bit 4, which gives the half carry. Zero is tested on
        // the truncated A. For example, 0x7F + 0x01 = 0x80 sets sign, overflow and half carry, and
        // clears carry and zero.
        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        // F is replaced as a whole, so any flag not built above, such as Subtract, ends up
        // cleared.
        emulator.F = (byte)flags;

        // Passes true, as every handler here that rewrites F does.
        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same flag formula as the B form, with C as the second addend.
    /// </summary>
    private static int ADD_A_C_DD_81<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.C;
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same flag formula as the B form, with D as the second addend.
    /// </summary>
    private static int ADD_A_D_DD_82<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.D;
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same flag formula as the B form, with E as the second addend.
    /// </summary>
    private static int ADD_A_E_DD_83<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.E;
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Adds IXH to A using the same flag formula as the plain-register adds.
    /// </summary>
    private static int ADD_A_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.IXH;
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Adds IXL to A using the same flag formula as the plain-register adds.
    /// </summary>
    private static int ADD_A_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.IXL;
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Adds the byte at IX plus a signed displacement to A. It first fetches the displacement and
    /// operand the way the indexed loads do, then applies the register-add flag formula with data
    /// as the second addend.
    /// </summary>
    private static int ADD_A_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var addend1 = emulator.A;
        var addend2 = emulator.data;
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        // Combines the true flag argument of the arithmetic forms with the 11 of the
        // indexed-memory forms.
        return emulator.CompleteInstruction(true, 11);
    }
    /// <summary>
    /// Both addends are A, so this doubles A. Overflow is set whenever bit 7 changes; for example,
    /// 0x40 + 0x40 = 0x80 sets sign and overflow, with no half carry.
    /// </summary>
    private static int ADD_A_A_DD_87<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.A;
        var result = addend1 + addend2;
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Works like ADD, except bit 0 of F is added in as a carry. Carry, half carry and overflow
    /// then all reflect that extra 1.
    /// </summary>
    private static int ADC_A_B_DD_88<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.B;
        // For example, A = 0xFF and B = 0x00 with bit 0 of F set gives 0x100. A becomes 0 with
        // zero, carry and half carry set. The half-carry term still works because the carry-in
        // appears in result but in neither addend.
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same as the B form of ADC, with C as the second addend.
    /// </summary>
    private static int ADC_A_C_DD_89<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.C;
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same as the B form of ADC, with D as the second addend.
    /// </summary>
    private static int ADC_A_D_DD_8A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.D;
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same as the B form of ADC, with E as the second addend.
    /// </summary>
    private static int ADC_A_E_DD_8B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.E;
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Adds IXH plus bit 0 of F to A, using the shared flag formula.
    /// </summary>
    private static int ADC_A_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.IXH;
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Adds IXL plus bit 0 of F to A, using the shared flag formula.
    /// </summary>
    private static int ADC_A_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.IXL;
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Adds the byte at IX plus a signed displacement, and bit 0 of F, to A. It reads the
    /// displacement and then the operand before computing the flags.
    /// </summary>
    private static int ADC_A_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        // The byte in data after this read is used as the signed displacement.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var addend1 = emulator.A;
        var addend2 = emulator.data;
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 11);
    }
    /// <summary>
    /// Doubles A and adds bit 0 of F. With that bit set, 0x80 + 0x80 + 1 = 0x101 leaves A = 0x01
    /// with carry and overflow set.
    /// </summary>
    private static int ADC_A_A_DD_8F<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var addend1 = emulator.A;
        var addend2 = emulator.A;
        var result = addend1 + addend2 + (emulator.F & 1);
                
        emulator.A = (byte)result;

        var flags = result & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((result >> 8) & Z80Flags.Carry) |
                    ((result ^ addend1) & (result ^ addend2) & 128) >> 5 |
                    ((addend1 ^ addend2 ^ result) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Subtracts B from A. The difference is an int that goes negative on a borrow, and Subtract is
    /// always set in the new flags.
    /// </summary>
    private static int SUB_B_DD_90<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.B;
        // For example, A = 0x00 and B = 0x01 gives -1, and A becomes 0xFF. Because -1 has every
        // bit set, the sign, undocumented and half-carry bits are all set. The arithmetic shift by
        // 8 also keeps bit 0 set, so carry records the borrow.
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        // Overflow requires the operands' signs to differ and the result's sign to differ from the
        // minuend's. For example, 0x80 - 0x01 = 0x7F sets it, since the value moves from -128 to
        // +127. The shifted bit 7 again lands on bit 2.
        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        // Assigning F outright drops every earlier flag, including the carry that SBC would read.
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same subtraction and flag formula as the B form, with C as subtrahend.
    /// </summary>
    private static int SUB_C_DD_91<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.C;
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same subtraction and flag formula as the B form, with D as subtrahend.
    /// </summary>
    private static int SUB_D_DD_92<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.D;
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Same subtraction and flag formula as the B form, with E as subtrahend.
    /// </summary>
    private static int SUB_E_DD_93<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.E;
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Subtracts IXH from A using the shared subtraction flags.
    /// </summary>
    private static int SUB_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.IXH;
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Subtracts IXL from A using the shared subtraction flags.
    /// </summary>
    private static int SUB_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.IXL;
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Subtracts the byte at IX plus a signed displacement from A. It first reads the displacement
    /// at PC, then the operand at the effective address kept in WZ.
    /// </summary>
    private static int SUB_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The signed displacement can wrap around the 16-bit address space, for example IX =
        // 0xFFFF plus 0x01 gives 0x0000.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var minuend = emulator.A;
        var subtrahend = emulator.data;
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 11);
    }
    /// <summary>
    /// Subtracting A from itself always gives 0. A is cleared and F holds only Subtract and Zero,
    /// whatever A held before.
    /// </summary>
    private static int SUB_A_DD_97<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.A;
        var difference = minuend - subtrahend;
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    /// <summary>
    /// Subtracts B and bit 0 of F from A. For example, A = 0x10 and B = 0x10 with that bit set
    /// gives -1, so A becomes 0xFF with carry set for the borrow, and sign and half carry set as
    /// well.
    /// </summary>
    private static int SBC_B_DD_98<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
    where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var minuend = emulator.A;
        var subtrahend = emulator.B;
        // Bit 0 of F is read before F is overwritten below. Reversing these steps would lose the
        // incoming borrow.
        var difference = minuend - subtrahend - (emulator.F & 1);
                
        emulator.A = (byte)difference;

        var flags = Z80Flags.Subtract |
                    difference & (Z80Flags.Sign | Z80Flags.Undocumented5 | Z80Flags.Undocumented3) |
                    ((difference >> 8) & Z80Flags.Carry) |
                    ((minuend ^ subtrahend) & (difference ^ minuend) & 128) >> 5 |
                    ((minuend ^ subtrahend ^ difference) & Z80Flags.HalfCarry) |
                    emulator.A.IsZero().ToByteWhenSet(Z80Flags.Zero);
        
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
}
