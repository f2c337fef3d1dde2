/*
 * Emulates a group of DD-prefixed Z80 opcodes: the 8-bit SBC, AND, XOR, OR and CP forms with B, C,
 * D, E, IXH, IXL, (IX+d) or A as the operand, plus RET NZ, POP BC, JP NZ and JP. Every handler
 * first sets opcodeStepTable to OpcodeStepTableNoPrefix, then works on the registers of the shared
 * emulator instance, and ends by returning what CompleteInstruction gives back. Memory is reached
 * only by setting emulator.address and calling handler.OnActionRequired with
 * ActionRequired.MemoryRead; the code then uses the byte held in emulator.data. Each ALU handler
 * builds the flags afresh in a local and writes F once, using the Z80 layout S=bit 7, Z=6, Y=5,
 * H=4, X=3, P/V=2, N=1, C=0.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// SBC A,C: subtracts C and the carry bit (bit 0 of F) from A, then rebuilds all eight flag
    /// bits from the wide result rather than updating the old F.
    /// </summary>
    private static int SBC_C_DD_99<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Every handler in this group starts with this step, so the table in force when a
        // DD-prefixed opcode was dispatched does not carry over to the next opcode.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.C;
        // The subtraction is done in int, so a borrow shows up as a negative value instead of
        // wrapping. For example, A=0x00, C=0x01 and carry 0 give -1, which is stored in A as 0xFF.
        var result = a - operand - (emulator.F & 0b0000_0001);
        emulator.A = (byte)result;
        // Starts with only N (bit 1) set, because every subtract form sets N; the other bits are
        // ORed in below.
        var f = (Z80CpuFlags)0b0000_0010;
        // S, Y and X are copied from bits 7, 5 and 3 of the result. For a negative int the mask
        // still picks the low bits, so -1 gives 0xA8.
        f |= (Z80CpuFlags)(result & 0b1010_1000);
        // Carry is bit 8 of the int result. A right shift of a negative int keeps its sign bits,
        // so any borrow yields 1: -1 gives 1, and 0x0E gives 0.
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        // P/V as overflow: it is set when A and the operand have different signs and the result's
        // sign differs from A. For A=0x80, operand 0x01 and carry 0, the result is 0x7F; 0x81 &
        // 0xFF & 0x80 is 0x80, and shifted right by 5 that is 0x04.
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        // H is bit 4 of a^operand^result, which is the borrow into bit 4. For A=0x10, operand 0x01
        // and carry 1, the result is 0x0E; 0x10^0x01^0x0E is 0x1F, so H is set, and the whole F
        // comes to 0x1A.
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        // Z is tested on the stored byte, not on the int. For A=0x00, operand 0xFF and carry 1,
        // the result is -256, which becomes 0x00, so Z and C are both set.
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        // The register forms pass true and 0 to CompleteInstruction. The (IX+d) forms below pass
        // 11, and the branch and stack handlers pass false with other numbers.
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// SBC A,D: same steps and flag rules as the SBC A,C handler above, with D as the subtrahend.
    /// </summary>
    private static int SBC_D_DD_9A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.D;
        var result = a - operand - (emulator.F & 0b0000_0001);
        emulator.A = (byte)result;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(result & 0b1010_1000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// SBC A,E: same steps and flag rules as the SBC A,C handler, with E as the subtrahend.
    /// </summary>
    private static int SBC_E_DD_9B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.E;
        var result = a - operand - (emulator.F & 0b0000_0001);
        emulator.A = (byte)result;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(result & 0b1010_1000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// SBC A,IXH: subtracts IXH and the carry from A, with the same flag rules as the plain
    /// register forms. No memory access takes place.
    /// </summary>
    private static int SBC_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.IXH;
        var result = a - operand - (emulator.F & 0b0000_0001);
        emulator.A = (byte)result;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(result & 0b1010_1000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// SBC A,IXL: as with IXH, but using IXL. A is the only register written besides F.
    /// </summary>
    private static int SBC_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.IXL;
        var result = a - operand - (emulator.F & 0b0000_0001);
        emulator.A = (byte)result;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(result & 0b1010_1000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// SBC A,(IX+d): reads a signed displacement from the instruction stream, then reads the
    /// operand byte from IX plus that displacement, and then subtracts with carry using the same
    /// flag rules as the register forms.
    /// </summary>
    private static int SBC_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The displacement byte sits at PC, and PC moves past it before the operand read, so the
        // next fetch starts after the displacement.
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The sbyte cast sign-extends the displacement. With IX=0x4000 and d=0xFE, the address is
        // 0x3FFE; with IX=0xFFFF and d=0x02, the ushort cast wraps it to 0x0001. WZ keeps this
        // effective address after the instruction.
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        // The second read must come after address is moved to WZ. The byte in data then stops
        // being the displacement and becomes the operand.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var a = emulator.A;
        var operand = emulator.data;
        var result = a - operand - (emulator.F & 0b0000_0001);
        emulator.A = (byte)result;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(result & 0b1010_1000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// SBC A,A: because a equals operand, the result is just minus the carry. Carry 0 leaves A=0x00
    /// and F=0x42 (Z and N). Carry 1 gives -1, so A=0xFF and F=0xBB (S, Y, H, X, N and C).
    /// </summary>
    private static int SBC_A_DD_9F<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.A;
        var result = a - operand - (emulator.F & 0b0000_0001);
        emulator.A = (byte)result;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(result & 0b1010_1000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND B: ANDs B into A and sets the flags from the new A.
    /// </summary>
    private static int AND_B_DD_A0<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.B;
        // H is always set, while N and C are always cleared, because they are never ORed in below.
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        // P/V acts as parity here. It is set when A has an even number of 1 bits: A=0x03 has 2
        // bits, ~2 & 1 is 1, giving 0x04; A=0x07 has 3 bits, giving 0.
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND C: same flag rules as AND B, with C as the mask.
    /// </summary>
    private static int AND_C_DD_A1<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.C;
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND D: same flag rules as AND B, with D as the mask.
    /// </summary>
    private static int AND_D_DD_A2<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.D;
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND E: same flag rules as AND B, with E as the mask.
    /// </summary>
    private static int AND_E_DD_A3<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.E;
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND IXH: ANDs the IXH register into A, with the same flag rules as AND B.
    /// </summary>
    private static int AND_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.IXH;
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND IXL: ANDs the IXL register into A, with the same flag rules as AND B.
    /// </summary>
    private static int AND_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.IXL;
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// AND (IX+d): takes the displacement and operand reads from the SBC (IX+d) handler, then
    /// applies the AND flag rules.
    /// </summary>
    private static int AND_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // At this point data holds the byte read from WZ, not the displacement read earlier.
        emulator.A &= emulator.data;
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// AND A: A &amp; A equals A, so A is left untouched and only the flags are rebuilt. For
    /// example, A=0x00 gives F=0x54 (Z, H and P/V).
    /// </summary>
    private static int AND_A_DD_A7<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var f = (Z80CpuFlags)0b0001_0000;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR B: XORs B into A. The flags follow the same pattern as AND, except that H is not set.
    /// </summary>
    private static int XOR_B_DD_A8<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.B;
        // Starting from None clears H, N and C, and leaves S, Y, X, P/V and Z to be set from A.
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR C: same steps as XOR B, with C as the operand.
    /// </summary>
    private static int XOR_C_DD_A9<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.C;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR D: same steps as XOR B, with D as the operand.
    /// </summary>
    private static int XOR_D_DD_AA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.D;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR E: same steps as XOR B, with E as the operand.
    /// </summary>
    private static int XOR_E_DD_AB<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.E;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR IXH: XORs the IXH register into A, with the flag rules of XOR B.
    /// </summary>
    private static int XOR_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.IXH;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR IXL: XORs the IXL register into A, with the flag rules of XOR B.
    /// </summary>
    private static int XOR_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.IXL;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// XOR (IX+d): the same two reads through PC and WZ as the other indexed forms, then XOR with
    /// the fetched byte.
    /// </summary>
    private static int XOR_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A ^= emulator.data;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// XOR A: A ^ A is always zero, so A is cleared directly and F always ends up 0x44. Zero has no
    /// 1 bits, which is even parity, so P/V and Z are set.
    /// </summary>
    private static int XOR_A_DD_AF<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = 0;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR B: ORs B into A. The flags use the XOR rules: H, N and C are cleared, and S, Y, X, parity
    /// and Z come from A.
    /// </summary>
    private static int OR_B_DD_B0<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.B;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR C: same steps as OR B, with C as the operand.
    /// </summary>
    private static int OR_C_DD_B1<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.C;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR D: same steps as OR B, with D as the operand.
    /// </summary>
    private static int OR_D_DD_B2<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.D;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR E: same steps as OR B, with E as the operand.
    /// </summary>
    private static int OR_E_DD_B3<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.E;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR IXH: ORs the IXH register into A, with the flag rules of OR B.
    /// </summary>
    private static int OR_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.IXH;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR IXL: ORs the IXL register into A, with the flag rules of OR B.
    /// </summary>
    private static int OR_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= emulator.IXL;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// OR (IX+d): reads the displacement at PC and the operand at IX+d into WZ and data, then ORs
    /// the operand into A.
    /// </summary>
    private static int OR_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A |= emulator.data;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// OR A: A | A equals A, so only the flags are rebuilt. For example, A=0x80 has one bit set,
    /// which is odd parity, so F=0x80.
    /// </summary>
    private static int OR_A_DD_B7<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var f = Z80CpuFlags.None;
        f |= (Z80CpuFlags)(emulator.A & 0b1010_1000);
        f |= (Z80CpuFlags)((~BitOperations.PopCount(emulator.A) & 0b0000_0001) << 2);
        f |= (Z80CpuFlags)(emulator.A == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// CP B: works out A minus B like SUB, but only the flags are kept; A is not written.
    /// </summary>
    private static int CP_B_DD_B8<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.B;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        // Unlike SBC, Y and X come from the operand rather than the result.
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        // S alone comes from bit 7 of the result.
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        // Z tests the int result, which is zero only when A equals the operand. Example: A=0x05
        // and B=0x28 give -35, with S, Y, H, X, N and C set, so F=0xBB.
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// CP C: same comparison and flag rules as CP B, with C as the operand.
    /// </summary>
    private static int CP_C_DD_B9<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.C;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// CP D: same comparison and flag rules as CP B, with D as the operand.
    /// </summary>
    private static int CP_D_DD_BA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.D;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// CP E: same comparison and flag rules as CP B, with E as the operand.
    /// </summary>
    private static int CP_E_DD_BB<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.E;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// CP IXH: compares A with the IXH register; Y and X come from IXH.
    /// </summary>
    private static int CP_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.IXH;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// CP IXL: compares A with the IXL register; Y and X come from IXL.
    /// </summary>
    private static int CP_IXL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.IXL;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// CP (IX+d): fetches the operand through the displacement path, then compares. Y and X come
    /// from the fetched memory byte.
    /// </summary>
    private static int CP_IX_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var a = emulator.A;
        // The operand is the byte from the second read at WZ, so it also feeds Y and X below.
        var operand = emulator.data;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 11);
    }

    /// <summary>
    /// CP A: the result is always 0, so F is 0x42 plus bits 5 and 3 of A. Carry, H and overflow
    /// stay clear.
    /// </summary>
    private static int CP_A_DD_BF<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var a = emulator.A;
        var operand = emulator.A;
        var result = a - operand;
        var f = (Z80CpuFlags)0b0000_0010;
        f |= (Z80CpuFlags)(operand & 0b0010_1000);
        f |= (Z80CpuFlags)(result & 0b1000_0000);
        f |= (Z80CpuFlags)((result >> 8) & 0b0000_0001);
        f |= (Z80CpuFlags)(((a ^ operand) & (result ^ a) & 0b1000_0000) >> 5);
        f |= (Z80CpuFlags)((a ^ operand ^ result) & 0b0001_0000);
        f |= (Z80CpuFlags)(result == 0 ? 1 << 6 : 0);
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// RET NZ: returns only when the Z flag (bit 6 of F) is clear, by popping the return address
    /// from the stack into PC.
    /// </summary>
    private static int RET_NZ_DD_C0<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // If Z is set, nothing is read and SP and PC are left alone. The early exit passes 1 to
        // CompleteInstruction instead of the 7 passed on the taken path.
        if ((emulator.F & 0b0100_0000) == 0b0100_0000)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;
        // The second stack address is worked out as a ushort, so it wraps from 0xFFFF to 0x0000.
        var temporarySP = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;
        emulator.address = temporarySP;
        temporarySP += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;
        // The low byte comes from SP and the high byte from SP+1. For example, 0x34 then 0x12
        // gives PC=0x1234.
        emulator.PC = (ushort)((high << 8) + low);
        // SP is committed only after both reads. With SP=0xFFFF, the reads come from 0xFFFF and
        // 0x0000, and SP ends at 0x0001.
        emulator.SP = temporarySP;
        // W and Z receive the popped high and low bytes, so WZ matches the new PC.
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// POP BC: pops two bytes from the stack into BC, low byte first. SP wraps the same way as in
    /// RET NZ and ends 2 higher.
    /// </summary>
    private static int POP_BC_DD_C1<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        var temporarySP = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;
        emulator.address = temporarySP;
        temporarySP += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;
        // SP is written before BC, but both stack reads have already finished, so the order does
        // not affect which bytes are loaded.
        emulator.SP = temporarySP;
        emulator.BC = (ushort)((high << 8) + low);
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// JP NZ: always reads the two-byte target after the opcode, then jumps there only when the Z
    /// flag is clear.
    /// </summary>
    private static int JP_NZ_DD_C2<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        // Both address bytes are read even when the jump is not taken, so the untaken path still
        // leaves PC just past the operand.
        var temporaryPC = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;
        emulator.address = temporaryPC;
        temporaryPC += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;
        // With PC=0x1000 and bytes 0x34, 0x12: if Z is clear, PC becomes 0x1234; if Z is set, PC
        // becomes 0x1002.
        if ((emulator.F & 0b0100_0000) == 0)
        {
            temporaryPC = (ushort)((high << 8) + low);
        }
        
        emulator.PC = temporaryPC;
        // W and Z take the target bytes whether or not the jump is taken.
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// JP: unconditional jump. It reads the low and then the high target byte from PC and PC+1, the
    /// same way as JP NZ.
    /// </summary>
    private static int JP_DD_C3<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var temporaryPC = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;
        emulator.address = temporaryPC;
        temporaryPC += 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;
        // The target always replaces the advanced PC, so PC ends up equal to the two bytes just
        // read. For example, 0x34 then 0x12 gives 0x1234.
        temporaryPC = (ushort)((high << 8) + low);
        emulator.PC = temporaryPC;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 6);
    }
}
