/*
 * Executes one Z80 instruction per method: SET of bit 6 or 7 on a register or on the byte at (HL),
 * then a run of loads, 8- and 16-bit increments and decrements, accumulator rotates, the AF
 * exchange, relative jumps, 16-bit adds into IX and decimal adjust. Every method first points
 * opcodeStepTable back at OpcodeStepTableNoPrefix, then changes the emulator's register fields
 * directly. Memory is reached only through handler.OnActionRequired, after the emulator's address
 * field (and, for writes, its data field) has been set. Each method ends by returning
 * CompleteInstruction, passing a tStates value where the instruction needs one, and a true first
 * argument in the methods that compute a new F.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Sets bit 6 of B by OR-ing in the mask 0x40 and leaves every other bit and all flags alone;
    /// for example B = 0x01 becomes 0x41, and if bit 6 is already set B does not change.
    /// </summary>
    private static int SET_0x06_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // Resetting the step table makes the next opcode byte decode from the unprefixed table,
        // whichever prefix routed execution here; every method below starts the same way.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_06.Doc.cs"
        emulator.B |= (byte)(0x01 << 6);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// Same as the B form but on C: C |= 0x40, with no flag change.
    /// </summary>
    private static int SET_0x06_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_06.Doc.cs"
        emulator.C |= (byte)(0x01 << 6);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// D |= 0x40, with no flag change; for example D = 0xBF becomes 0xFF.
    /// </summary>
    private static int SET_0x06_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_06.Doc.cs"
        emulator.D |= (byte)(0x01 << 6);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// E |= 0x40, with no flag change.
    /// </summary>
    private static int SET_0x06_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_06.Doc.cs"
        emulator.E |= (byte)(0x01 << 6);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// H |= 0x40; only the high byte of HL changes, so HL = 0x1234 becomes 0x5234.
    /// </summary>
    private static int SET_0x06_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_06.Doc.cs"
        emulator.H |= (byte)(0x01 << 6);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// L |= 0x40; only the low byte of HL changes.
    /// </summary>
    private static int SET_0x06_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_06.Doc.cs"
        emulator.L |= (byte)(0x01 << 6);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// Read-modify-write on the byte HL points at: read it, OR in 0x40, and write it back to the
    /// same address, with no flag change.
    /// </summary>
    private static int SET_0x06_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Sets/SET_06.Doc.cs"
        // The address is latched once, so the read and the write both target the same location.
        emulator.address = emulator.HL;
    #line default
    #line 9  "Z80/Instructions/Sets/SET_06.Doc.cs"
        // The fetched byte is taken from emulator.data after this request, so the OR below works
        // on the memory value.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default
    #line 10 "Z80/Instructions/Sets/SET_06.Doc.cs"
        // For example, a stored 0x00 becomes 0x40 and a stored 0x40 stays 0x40; the write still
        // happens in both cases.
        emulator.data |= (byte)(0x01 << 6);
    #line default
    #line 11 "Z80/Instructions/Sets/SET_06.Doc.cs"
        // The write reuses the unchanged address and carries the updated data byte.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
    #line default

        // This passes tStates 7, where the register forms pass none.
        return emulator.CompleteInstruction(tStates: 7);
    }

    /// <summary>
    /// A |= 0x40; F is not recomputed, so the flags keep their previous values.
    /// </summary>
    private static int SET_0x06_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_06.Doc.cs"
        emulator.A |= (byte)(0x01 << 6);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// Bit 7 uses the mask 0x80, so B = 0x7F becomes 0xFF; no flags change.
    /// </summary>
    private static int SET_0x07_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.B |= (byte)(0x01 << 7);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// C |= 0x80, with no flag change.
    /// </summary>
    private static int SET_0x07_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.C |= (byte)(0x01 << 7);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// D |= 0x80, with no flag change.
    /// </summary>
    private static int SET_0x07_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.D |= (byte)(0x01 << 7);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// E |= 0x80, with no flag change.
    /// </summary>
    private static int SET_0x07_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.E |= (byte)(0x01 << 7);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// H |= 0x80; HL = 0x0010 becomes 0x8010.
    /// </summary>
    private static int SET_0x07_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.H |= (byte)(0x01 << 7);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// L |= 0x80; HL = 0x0010 becomes 0x0090.
    /// </summary>
    private static int SET_0x07_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.L |= (byte)(0x01 << 7);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// Same read, OR and write-back sequence as the bit-6 (HL) form, but with mask 0x80; a stored
    /// 0x01 becomes 0x81.
    /// </summary>
    private static int SET_0x07_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.address = emulator.HL;
    #line default
    #line 9  "Z80/Instructions/Sets/SET_07.Doc.cs"
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default
    #line 10 "Z80/Instructions/Sets/SET_07.Doc.cs"
        // Only bit 7 is forced on; the other seven bits of the stored byte are kept.
        emulator.data |= (byte)(0x01 << 7);
    #line default
    #line 11 "Z80/Instructions/Sets/SET_07.Doc.cs"
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
    #line default

        // Same tStates 7 as the bit-6 memory form.
        return emulator.CompleteInstruction(tStates: 7);
    }

    /// <summary>
    /// A |= 0x80, with flags left as they were.
    /// </summary>
    private static int SET_0x07_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Sets/SET_07.Doc.cs"
        emulator.A |= (byte)(0x01 << 7);
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// Changes no register; it only resets the step table and completes.
    /// </summary>
    private static int NOP_DD_00<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Nops/NOP.Doc.cs"
        // No operation.
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// Loads BC from the two bytes after the opcode, low byte first, and leaves PC past both bytes;
    /// for example PC = 0x1000 with bytes 0x34, 0x12 gives BC = 0x1234 and PC = 0x1002.
    /// </summary>
    private static int LD_BC_nn_DD_01<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 12 "Z80/Instructions/Ldis/LD_BC_nn.Doc.cs"
        // The first read is at PC itself, where the low byte of the operand sits.
        emulator.address = emulator.PC;

        // M2: Retrieve low byte from memory.
        var nnLow = emulator.PC + 1;
        // The low operand byte is taken from emulator.data right after this request.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The low byte is copied out because the next read overwrites emulator.data.
        var low = emulator.data;

        // M3: Retrieve high byte from memory.
        emulator.address = (ushort)nnLow;
        // nnLow is an int here, so it is cast to ushort when stored; from PC = 0xFFFF the reads go
        // to 0xFFFF and 0x0000 and PC ends at 0x0001.
        ++nnLow;
        // The second read fetches the high operand byte.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;

        // Final: Load absolute address. Set PC beyond this instruction.
        emulator.PC = (ushort)nnLow;
        // Combines the pair as high * 256 + low; low never exceeds 0xFF, so the sum cannot carry
        // into the high byte.
        emulator.BC = (ushort)((high << 8) + low);
    #line default

        // tStates 6 covers the two operand reads.
        return emulator.CompleteInstruction(tStates: 6);
    }

    /// <summary>
    /// Stores A at the address in BC and then loads W with A and Z with C + 1 wrapped to a byte;
    /// for example BC = 0x20FF and A = 0x55 give Z = 0x00 and W = 0x55.
    /// </summary>
    private static int LD_BC_A_DD_02<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Ldis/LD_BC_A.Doc.cs"
        // M2: Update memory location that (BC) refers to with value of A.
        emulator.address = emulator.BC;
        // The data byte to write is A itself.
        emulator.data = emulator.A;
    #line default

    #line 14 "Z80/Instructions/Ldis/LD_BC_A.Doc.cs"
        // Only the low byte is incremented, with byte wraparound, and B is not involved, so C =
        // 0xFF yields 0x00.
        var newLow = (byte)(emulator.C + 1);
        // A and the Z value are taken before the write request and then used for W and Z.
        var A = emulator.A;
    #line default

    #line 15 "Z80/Instructions/Ldis/LD_BC_A.Doc.cs"
        // Writes A to memory at BC; no flags change.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
    #line default

        // Final: Set Z to low of (BC)+1 value, and set W to value of A.
    #line 18 "Z80/Instructions/Ldis/LD_BC_A.Doc.cs"
        emulator.W = A;
        // The high byte of WZ comes from A, not from B.
        emulator.Z = newLow;
    #line default

        // Same tStates 3 as the matching load from (BC).
        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// Increments the 16-bit pair BC with wraparound (0xFFFF becomes 0x0000) and changes no flags.
    /// </summary>
    private static int INC_BC_DD_03<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Adds/INC_BC.Doc.cs"
        // The C# ushort increment wraps, so no overflow check is needed.
        emulator.BC++;
    #line default

        return emulator.CompleteInstruction(tStates: 2);
    }

    /// <summary>
    /// 8-bit increment of B that rebuilds F from the result: bits 5 and 3 and S copied from B, C
    /// kept, N cleared, P/V on overflow, H on carry out of bit 3, Z on zero.
    /// </summary>
    private static int INC_B_DD_04<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Adds/INC_B.Doc.cs"
        // B wraps as a byte, so 0xFF becomes 0x00.
        emulator.B++;

        // 0x28 copies bits 5 and 3 of the result into F.
        var newF = emulator.B & 0x28;
        // The carry flag survives the increment.
        newF |= emulator.F & 0x01;
        // Overflow only happens when 0x7F steps to 0x80, so the result being 0x80 sets P/V (bit
        // 2).
        newF |= Unsafe.BitCast<bool, byte>(emulator.B == 0x80) << 2;
        // A low nibble of zero after an increment means bit 3 carried, so H (bit 4) is set; for
        // example 0x0F becomes 0x10.
        newF |= Unsafe.BitCast<bool, byte>((emulator.B & 0x0F) == 0x00) << 4;
        // Z (bit 6) is set only when the result wrapped to 0x00.
        newF |= Unsafe.BitCast<bool, byte>(emulator.B == 0x00) << 6;
        // S is a copy of bit 7 of the result; for example 0x7F becomes 0x80, giving F = 0x94 plus
        // the old carry.
        newF |= emulator.B & 0x80;
        // N stays clear because newF never includes 0x02.
        emulator.F = (byte)newF;
    #line default

        // true is passed because F was recomputed.
        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// 8-bit decrement of B with N set; P/V flags the 0x80 to 0x7F step and H flags a borrow from
    /// bit 4.
    /// </summary>
    private static int DEC_B_DD_05<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Subs/DEC_B.Doc.cs"
        emulator.B--;

        // Starts with 0x02 so N is set for this subtraction.
        int newF = 0x02;
        newF |= emulator.B & 0x28;
        newF |= emulator.F & 0x01;
        // Only 0x80 minus one gives 0x7F, which is a signed overflow, so P/V is set.
        newF |= Unsafe.BitCast<bool, byte>(emulator.B == 0x7F) << 2;
        // A result nibble of 0x0F means the low nibble borrowed; for example 0x80 becomes 0x7F,
        // giving F = 0x3E plus the old carry.
        newF |= Unsafe.BitCast<bool, byte>((emulator.B & 0x0F) == 0x0F) << 4;
        // Z is set when the result is 0x00, as when B was 0x01.
        newF |= Unsafe.BitCast<bool, byte>(emulator.B == 0x00) << 6;
        newF |= emulator.B & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Loads B with the byte that follows the opcode and moves PC past it.
    /// </summary>
    private static int LD_B_n_DD_06<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Ldis/LD_B_n.Doc.cs"
        // M2: Retrieve immediate value from memory.
        emulator.address = emulator.PC;
        // PC is advanced before the read request, but the read uses the address latched from the
        // old PC.
        emulator.PC++;
        // After this request emulator.data holds the operand that is copied into B.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

        // Final: Set value of B.
    #line 15 "Z80/Instructions/Ldis/LD_B_n.Doc.cs"
        emulator.B = emulator.data;
    #line default

        // tStates 3 covers the operand read.
        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// Rotates A left by one; the old bit 7 goes to both bit 0 and the carry flag. S, Z and P/V are
    /// kept, and bits 5 and 3 come from the new A.
    /// </summary>
    private static int RLCA_DD_07<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Rotates/RLCA.Doc.cs"
        // Keeps the pre-rotate A so its bit 7 can become the carry.
        var carry = emulator.A;
        // The shifted value is an int; the byte cast drops the bit that moved out to bit 8; for
        // example 0x81 becomes 0x03.
        emulator.A = (byte)((emulator.A << 1) | (emulator.A >> 7));

        int newF = emulator.A & 0x28;
        // Keep all flags except N and H, which are reset, and C, which is set to the bit rotated. 
        newF |= emulator.F & 0xC4;
        // Old A >> 7 is 0 or 1, placed directly in the carry bit; 0x81 gives C = 1.
        newF |= carry >> 7;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Swaps the whole AF pair with the shadow AF pair through a temporary, so both A and F trade
    /// places; running it twice restores the original state.
    /// </summary>
    private static int EX_AF_AF_shadow_DD_08<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Exs/EX_AF_AF_shadow.Doc.cs"
        // The temporary is needed because the shadow is overwritten before AF receives the old
        // shadow.
        var tmpAF = emulator.Shadow_AF;
        emulator.Shadow_AF = emulator.AF;
        emulator.AF = tmpAF;
    #line default

        return emulator.CompleteInstruction();
    }

    /// <summary>
    /// Adds BC into IX, sets WZ to the old IX + 1, and recomputes only C, H, N and bits 5 and 3; S,
    /// Z and P/V are kept.
    /// </summary>
    private static int ADD_IX_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Adds/ADD_IX_BC.Doc.cs"
        var IX = emulator.IX;
        var BC = emulator.BC;
    #line default

    #line 12 "Z80/Instructions/Adds/ADD_IX_BC.Doc.cs"
        // ushort plus ushort is evaluated as an int, so the sum keeps bit 16, up to 0x1FFFE.
        var result = IX + BC;
        // This second sum equals result and is the value read for the flag bits below.
        var result32 = IX + BC;
    #line default

    #line 14 "Z80/Instructions/Adds/ADD_IX_BC.Doc.cs"
        emulator.IX = (ushort)result;
        // Uses the IX value from before the add, wrapped to 16 bits.
        emulator.WZ = (ushort)(IX + 1); 

        // Preserved - S, Z and P/V; reset - N; test - C, H, 5th bit, and 3rd bit
        int newF = emulator.F & 0xC4;
        // Bits 5 and 3 come from the high byte of the 17-bit sum.
        newF |= (result32 >> 8) & 0x28;
        // Bit 16 of the sum becomes C; for example IX = 0xFFFF and BC = 0x0001 give 0x10000, so C
        // = 1 and IX = 0x0000.
        newF |= result32 >> 16 & 0x01;
        // XOR of both operands and the sum leaves bit 12 set exactly when bit 11 carried into it,
        // and >> 8 moves that bit to H (bit 4); for example 0x0FFF + 0x0001 gives H = 1.
        newF |= ((IX ^ result ^ BC) & 0x1000) >> 8;
        emulator.F = (byte)newF;
    #line default

        // Both the flag indicator and tStates 7 are passed.
        return emulator.CompleteInstruction(true, tStates: 7); 
    }

    /// <summary>
    /// Loads A from the byte at address BC and sets WZ to BC + 1; no flags change.
    /// </summary>
    private static int LD_A_BC_DD_0A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 14 "Z80/Instructions/Ldis/LD_A_BC.Doc.cs"
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A = emulator.data;
        // The sum is cast to ushort, so BC = 0xFFFF gives WZ = 0x0000.
        emulator.WZ = (ushort)(emulator.BC + 1);
    #line default

        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// Decrements BC with 16-bit wraparound (0x0000 becomes 0xFFFF); no flags change.
    /// </summary>
    private static int DEC_BC_DD_0B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Subs/DEC_BC.Doc.cs"
        emulator.BC--;
    #line default

        return emulator.CompleteInstruction(tStates: 2);
    }

    /// <summary>
    /// Same flag rules as the B increment, applied to C.
    /// </summary>
    private static int INC_C_DD_0C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Adds/INC_C.Doc.cs"
        emulator.C++;

        var newF = emulator.C & 0x28;
        newF |= emulator.F & 0x01;
        // P/V is set only when C steps from 0x7F to 0x80.
        newF |= Unsafe.BitCast<bool, byte>(emulator.C == 0x80) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.C & 0x0F) == 0x00) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.C == 0x00) << 6;
        newF |= emulator.C & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Same flag rules as the B decrement, applied to C.
    /// </summary>
    private static int DEC_C_DD_0D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Subs/DEC_C.Doc.cs"
        emulator.C--;

        // N is set from the start, as in every 8-bit decrement here.
        int newF = 0x02;
        newF |= emulator.C & 0x28;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(emulator.C == 0x7F) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.C & 0x0F) == 0x0F) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.C == 0x00) << 6;
        newF |= emulator.C & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Loads C with the byte after the opcode and advances PC by one.
    /// </summary>
    private static int LD_C_n_DD_0E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Ldis/LD_C_n.Doc.cs"
        // M2: Retrieve immediate value from memory.
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

        // Final: Set value of C.
    #line 15 "Z80/Instructions/Ldis/LD_C_n.Doc.cs"
        emulator.C = emulator.data;
    #line default

        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// Rotates A right by one; the old bit 0 goes to both bit 7 and the carry, S, Z and P/V are
    /// kept, and bits 5 and 3 come from the new A.
    /// </summary>
    private static int RRCA_DD_0F<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Rotates/RRCA.Doc.cs"
        var oldA = emulator.A;
        // A << 7 places the old bit 0 in bit 7, and the byte cast drops everything above it; for
        // example 0x01 becomes 0x80.
        emulator.A = (byte)((emulator.A >> 1) | (emulator.A << 7));

        // The carry is the bit shifted out, taken from the value before the rotate.
        var newF = oldA & 0x01;
        newF |= emulator.A & 0x28;
        // Keep all flags except N and H, which are reset, and C, which is set to the bit rotated. 
        newF |= emulator.F & 0xC4;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Decrements B and jumps relative by the signed offset byte unless B reached zero; the offset
    /// counts from the address after the offset byte.
    /// </summary>
    private static int DJNZ_d_DD_10<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 12 "Z80/Instructions/Jumps/DJNZ_d.Doc.cs"
        // M2: Retrieve offset from memory.
        emulator.address = emulator.PC;
        // newPC points past the offset byte and is the fall-through target when no branch is
        // taken.
        var newPC = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

        // Check if branch will be taken.
    #line 17 "Z80/Instructions/Jumps/DJNZ_d.Doc.cs"
        --emulator.B;
        // Only a result of exactly zero ends the loop; B = 0 on entry wraps to 0xFF, so the branch
        // is taken.
        if (emulator.B == 0)
        {
            emulator.PC = newPC;
            // The not-taken path passes tStates 4 and never touches WZ.
            return emulator.CompleteInstruction(tStates: 4);
        }
    #line default

        // M3: No operation to match timings of taken branch.
        // M4: Add offset to low of PC, and set W to high of PC.
    #line 26 "Z80/Instructions/Jumps/DJNZ_d.Doc.cs"
        newPC = (ushort)(newPC + (sbyte)emulator.data);
        emulator.WZ = newPC;
    #line default

        // Final: Set PC beyond this instruction.
    #line 29 "Z80/Instructions/Jumps/DJNZ_d.Doc.cs"
        emulator.PC = newPC;
    #line default

        // The taken path passes tStates 9; for example an offset byte 0xFE at 0x8001 branches to
        // 0x8002 - 2 = 0x8000.
        return emulator.CompleteInstruction(tStates: 9);
    }

    /// <summary>
    /// Loads DE from the two bytes after the opcode, low byte first, and leaves PC past both, just
    /// like the BC form.
    /// </summary>
    private static int LD_DE_nn_DD_11<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 12 "Z80/Instructions/Ldis/LD_DE_nn.Doc.cs"
        emulator.address = emulator.PC;

        // M2: Retrieve low byte from memory.
        var nnLow = emulator.PC + 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;

        // M3: Retrieve high byte from memory.
        emulator.address = (ushort)nnLow;
        ++nnLow;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;

        // Final: Load absolute address. Set PC beyond this instruction.
        emulator.PC = (ushort)nnLow;
        // For example, bytes 0xCD, 0xAB give DE = 0xABCD.
        emulator.DE = (ushort)((high << 8) + low);
    #line default

        return emulator.CompleteInstruction(tStates: 6);
    }

    /// <summary>
    /// Stores A at DE, then sets Z to E + 1 as a byte and W to A; DE itself is unchanged.
    /// </summary>
    private static int LD_DE_A_DD_12<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Ldis/LD_DE_A.Doc.cs"
        // M2: Update memory location that (DE) refers to with value of A.
        emulator.address = emulator.DE;
        emulator.data = emulator.A;
    #line default

    #line 14 "Z80/Instructions/Ldis/LD_DE_A.Doc.cs"
        // Only E is incremented, with byte wraparound, so DE = 0x12FF yields Z = 0x00.
        var newLow = (byte)(emulator.E + 1);
        var A = emulator.A;
    #line default

    #line 15 "Z80/Instructions/Ldis/LD_DE_A.Doc.cs"
        // The write happens after the Z and W inputs are captured.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
    #line default

        // Final: Set Z to low of (DE)+1 value, and set W to value of A.
    #line 18 "Z80/Instructions/Ldis/LD_DE_A.Doc.cs"
        emulator.W = A;
        emulator.Z = newLow;
    #line default

        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// 16-bit increment of DE with wraparound; no flags change.
    /// </summary>
    private static int INC_DE_DD_13<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Adds/INC_DE.Doc.cs"
        emulator.DE++;
    #line default

        return emulator.CompleteInstruction(tStates: 2);
    }

    /// <summary>
    /// Same flag rules as the B increment, applied to D.
    /// </summary>
    private static int INC_D_DD_14<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Adds/INC_D.Doc.cs"
        emulator.D++;

        var newF = emulator.D & 0x28;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(emulator.D == 0x80) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.D & 0x0F) == 0x00) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.D == 0x00) << 6;
        newF |= emulator.D & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Same flag rules as the B decrement, applied to D.
    /// </summary>
    private static int DEC_D_DD_15<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Subs/DEC_D.Doc.cs"
        emulator.D--;

        int newF = 0x02;
        newF |= emulator.D & 0x28;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(emulator.D == 0x7F) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.D & 0x0F) == 0x0F) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.D == 0x00) << 6;
        newF |= emulator.D & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Loads D with the byte after the opcode and advances PC by one.
    /// </summary>
    private static int LD_D_n_DD_16<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Ldis/LD_D_n.Doc.cs"
        // M2: Retrieve immediate value from memory.
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

        // Final: Set value of D.
    #line 15 "Z80/Instructions/Ldis/LD_D_n.Doc.cs"
        emulator.D = emulator.data;
    #line default

        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// Rotates A left through the carry: the old carry enters bit 0 and the old bit 7 becomes the
    /// new carry.
    /// </summary>
    private static int RLA_DD_17<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Rotates/RLA.Doc.cs"
        var carry = emulator.A;
        // F still holds the old flags here, so F & 0x01 is the incoming carry; A = 0x80 with C = 0
        // gives A = 0x00.
        emulator.A = (byte)((emulator.A << 1) | (emulator.F & 0x01));

        int newF = emulator.A & 0x28;
        // Keep all flags except N and H, which are reset, and C, which is set to the bit rotated. 
        newF |= emulator.F & 0xC4;
        // The old bit 7 becomes the carry, so 0x80 gives C = 1 even though A is now zero, and Z is
        // kept rather than set.
        newF |= carry >> 7;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Unconditional relative jump: reads a signed offset and sets PC and WZ to the address after
    /// the offset byte plus that offset.
    /// </summary>
    private static int JR_d_DD_18<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 13 "Z80/Instructions/Jumps/JR_d.Doc.cs"
        emulator.address = emulator.PC;
        // The jump is relative to the address after the offset byte, not to the opcode.
        var newPC = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

    #line 22 "Z80/Instructions/Jumps/JR_d.Doc.cs"
        // The sbyte cast sign-extends, so 0x80 jumps back 128 and 0x7F forward 127; the ushort
        // cast wraps across 0x0000 and 0xFFFF.
        newPC = (ushort)(newPC + (sbyte)emulator.data);
        emulator.WZ = newPC;

        // M5: Set PC.
        emulator.PC = newPC;
    #line default

        // tStates 8 covers the offset read and the address calculation.
        return emulator.CompleteInstruction(tStates: 8);
    }

    /// <summary>
    /// Adds DE into IX with the same flag rules as the BC form; WZ again receives the old IX + 1.
    /// </summary>
    private static int ADD_IX_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Adds/ADD_IX_DE.Doc.cs"
        var IX = emulator.IX;
        var DE = emulator.DE;
    #line default

    #line 12 "Z80/Instructions/Adds/ADD_IX_DE.Doc.cs"
        var result = IX + DE;
        // Bit 16 of this int sum supplies the carry below.
        var result32 = IX + DE;
    #line default

    #line 14 "Z80/Instructions/Adds/ADD_IX_DE.Doc.cs"
        emulator.IX = (ushort)result;
        emulator.WZ = (ushort)(IX + 1); 

        // Preserved - S, Z and P/V; reset - N; test - C, H, 5th bit, and 3rd bit
        int newF = emulator.F & 0xC4;
        newF |= (result32 >> 8) & 0x28;
        newF |= result32 >> 16 & 0x01;
        newF |= ((IX ^ result ^ DE) & 0x1000) >> 8;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true, tStates: 7); 
    }

    /// <summary>
    /// Loads A from the byte at DE and sets WZ to DE + 1 with 16-bit wraparound.
    /// </summary>
    private static int LD_A_DE_DD_1A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 14 "Z80/Instructions/Ldis/LD_A_DE.Doc.cs"
        emulator.address = emulator.DE;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A = emulator.data;
        emulator.WZ = (ushort)(emulator.DE + 1);
    #line default

        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// 16-bit decrement of DE with wraparound; no flags change.
    /// </summary>
    private static int DEC_DE_DD_1B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Subs/DEC_DE.Doc.cs"
        emulator.DE--;
    #line default

        return emulator.CompleteInstruction(tStates: 2);
    }

    /// <summary>
    /// Same flag rules as the B increment, applied to E.
    /// </summary>
    private static int INC_E_DD_1C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Adds/INC_E.Doc.cs"
        emulator.E++;

        var newF = emulator.E & 0x28;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(emulator.E == 0x80) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.E & 0x0F) == 0x00) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.E == 0x00) << 6;
        newF |= emulator.E & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Same flag rules as the B decrement, applied to E.
    /// </summary>
    private static int DEC_E_DD_1D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Subs/DEC_E.Doc.cs"
        emulator.E--;

        int newF = 0x02;
        newF |= emulator.E & 0x28;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(emulator.E == 0x7F) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.E & 0x0F) == 0x0F) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.E == 0x00) << 6;
        newF |= emulator.E & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Loads E with the byte after the opcode and advances PC by one.
    /// </summary>
    private static int LD_E_n_DD_1E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Ldis/LD_E_n.Doc.cs"
        // M2: Retrieve immediate value from memory.
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

        // Final: Set value of E.
    #line 15 "Z80/Instructions/Ldis/LD_E_n.Doc.cs"
        emulator.E = emulator.data;
    #line default

        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// Rotates A right through the carry: the old carry enters bit 7 and the old bit 0 becomes the
    /// new carry.
    /// </summary>
    private static int RRA_DD_1F<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Rotates/RRA.Doc.cs"
        var carry = emulator.A;
        // F << 7 is an int; after the byte cast only F's carry bit lands in bit 7, so A = 0x01
        // with C = 1 gives 0x80.
        emulator.A = (byte)((emulator.A >> 1) | (emulator.F << 7));

        int newF = emulator.A & 0x28;
        // Keep all flags except N and H, which are reset, and C, which is set to the bit rotated. 
        newF |= emulator.F & 0xC4;
        // Bit 0 of the pre-rotate A becomes the new carry.
        newF |= carry & 0x01;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Relative jump taken only when the Z flag is clear; the offset is always read first so PC can
    /// skip it either way.
    /// </summary>
    private static int JR_NZ_d_DD_20<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 12 "Z80/Instructions/Jumps/JR_NZ_d.Doc.cs"
        emulator.address = emulator.PC;
        var newPC = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

    #line 18 "Z80/Instructions/Jumps/JR_NZ_d.Doc.cs"
        // Z set means the branch is not taken: PC steps past the offset, WZ is not updated, and
        // tStates 3 is passed.
        if ((emulator.F & 0x40) == 0x40)
        {
            emulator.PC = newPC;
            return emulator.CompleteInstruction(tStates: 3);
        }
    #line default

    #line 26 "Z80/Instructions/Jumps/JR_NZ_d.Doc.cs"
        // Same sign-extended, wrapping offset add as the unconditional jump.
        newPC = (ushort)(newPC + (sbyte)emulator.data);
        emulator.WZ = newPC;
    #line default

        // M5: Set PC.
    #line 29 "Z80/Instructions/Jumps/JR_NZ_d.Doc.cs"
        emulator.PC = newPC;
    #line default

        return emulator.CompleteInstruction(tStates: 8);
    }

    /// <summary>
    /// Loads IX from the two bytes after the opcode, low byte first, and leaves PC past both.
    /// </summary>
    private static int LD_IX_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 12 "Z80/Instructions/Ldis/LD_IX_nn.Doc.cs"
        emulator.address = emulator.PC;

        // M2: Retrieve low byte from memory.
        var nnLow = emulator.PC + 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;

        // M3: Retrieve high byte from memory.
        emulator.address = (ushort)nnLow;
        ++nnLow;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;

        // Final: Load absolute address. Set PC beyond this instruction.
        emulator.PC = (ushort)nnLow;
        emulator.IX = (ushort)((high << 8) + low);
    #line default

        return emulator.CompleteInstruction(tStates: 6);
    }

    /// <summary>
    /// Reads a 16-bit address nn from the instruction stream and stores IX there, low byte at nn
    /// and high byte at nn + 1; it then sets WZ to nn + 1 and PC past the operand.
    /// </summary>
    private static int LD_nn_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 12 "Z80/Instructions/Ldis/LD_nn_IX.Doc.cs"
        emulator.address = emulator.PC;

        // M2: Retrieve low byte from memory.
        var nnLow = emulator.PC + 1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;

        // M3: Retrieve high byte from memory.
        emulator.address = (ushort)nnLow;
        ++nnLow;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;

        // M4: Write low byte to memory.
        emulator.address = (ushort)((high << 8) | low);
        emulator.data = emulator.IXL;

        // nn + 1 is cast to ushort, so nn = 0xFFFF sends the high byte to 0x0000.
        var nn = (ushort)(emulator.address + 1);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // M5: Write high byte to memory.
        emulator.address = nn;
        emulator.data = emulator.IXH;
        // The high byte of IX goes to the second location, completing the little-endian store.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // Final: Set PC beyond this instruction.
        emulator.PC = (ushort)nnLow;
        // WZ ends one above the operand address, not at it.
        emulator.WZ = (ushort)nn;
    #line default

        // tStates 12 covers two reads and two writes.
        return emulator.CompleteInstruction(tStates: 12);
    }

    /// <summary>
    /// 16-bit increment of IX with wraparound; no flags change.
    /// </summary>
    private static int INC_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 8  "Z80/Instructions/Adds/INC_IX.Doc.cs"
        emulator.IX++;
    #line default

        return emulator.CompleteInstruction(tStates: 2);
    }

    /// <summary>
    /// 8-bit increment of the high byte of IX with the same flag rules as INC B; the low byte is
    /// untouched even when IXH wraps to 0x00.
    /// </summary>
    private static int INC_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Adds/INC_IXH.Doc.cs"
        emulator.IXH++;

        var newF = emulator.IXH & 0x28;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(emulator.IXH == 0x80) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.IXH & 0x0F) == 0x00) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.IXH == 0x00) << 6;
        newF |= emulator.IXH & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// 8-bit decrement of the high byte of IX with the same flag rules as DEC B; no borrow reaches
    /// the low byte.
    /// </summary>
    private static int DEC_IXH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Subs/DEC_IXH.Doc.cs"
        emulator.IXH--;

        int newF = 0x02;
        newF |= emulator.IXH & 0x28;
        newF |= emulator.F & 0x01;
        newF |= Unsafe.BitCast<bool, byte>(emulator.IXH == 0x7F) << 2;
        newF |= Unsafe.BitCast<bool, byte>((emulator.IXH & 0x0F) == 0x0F) << 4;
        newF |= Unsafe.BitCast<bool, byte>(emulator.IXH == 0x00) << 6;
        newF |= emulator.IXH & 0x80;
        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Loads the high byte of IX from the byte after the opcode, leaving the low byte as it was,
    /// and advances PC by one.
    /// </summary>
    private static int LD_IXH_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 9  "Z80/Instructions/Ldis/LD_IXH_n.Doc.cs"
        // M2: Retrieve immediate value from memory.
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

        // Final: Set value of IXH.
    #line 15 "Z80/Instructions/Ldis/LD_IXH_n.Doc.cs"
        emulator.IXH = emulator.data;
    #line default

        return emulator.CompleteInstruction(tStates: 3);
    }

    /// <summary>
    /// Adjusts A to packed BCD after an add or subtract by adding or subtracting 0x06 and/or 0x60,
    /// chosen by H, C, N and A's value; for example A = 0x9A with F = 0 becomes 0x00 with F = 0x55.
    /// </summary>
    private static int DAA_DD_27<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 10 "Z80/Instructions/Misc/DAA.Doc.cs"
        var lowNibble = emulator.A & 0x0F;
        int correction = 0;

        // A low digit above 9, or a half-carry from the last operation, needs the 0x06 low-digit
        // correction.
        if ((emulator.F & 0x10) == 0x10 || lowNibble > 0x09)
        {
            correction += 0x06;
        }

        var carrySet = 0;
        // The comparison uses A before adjustment; any value above 0x99, or a set carry, needs
        // 0x60 and leaves C set.
        if ((emulator.F & 0x01) == 0x01 || emulator.A > 0x99)
        {
            correction += 0x60;
            carrySet = 0x01;
        }

        // N set means the last operation was a subtraction, so the correction is subtracted; the
        // byte cast wraps, as 0x9A + 0x66 gives 0x00.
        if ((emulator.F & 0x02) == 0x02)
        {
            emulator.A = (byte)(emulator.A - correction);
        }
        else {
            emulator.A = (byte)(emulator.A + correction);
        }

        // H depends on the direction: after a subtract it stays set only if H was set and the low
        // digit was below 6; after an add it is set when the low digit was 0x0A or more.
        int halfCarry = 0;
        if ((emulator.F & 0x02) == 0x02)
        {
            // For example, H set with a low digit of 3 gives a borrow across the nibble, so H
            // stays set.
            if ((emulator.F & 0x10) == 0x10 && lowNibble < 0x06)
            {
                halfCarry = 0x10;
            }
        }
        else if (lowNibble >= 0x0A)
        {
            halfCarry = 0x10;
        }

        // The carry is only ever set here, never cleared from a previously set state, because
        // carrySet reflects the old C as well as A > 0x99.
        int newF = carrySet;
        newF |= emulator.A & 0xA8;                           // Sz5-3-...
        newF |= halfCarry;                                   // Sz5H3-...
        newF |= emulator.F & 0x02;                           // Sz5H3-N
        // PopCount is odd or even; ~count & 1 is 1 for even, so P/V is set for even parity; 0x00
        // has zero set bits and sets P/V.
        newF |= ((~BitOperations.PopCount(emulator.A)) & 1) << 2;  // Sz5H3PN
        // Z is tested on the adjusted A, so the 0x9A example gives F = 0x01 | 0x10 | 0x04 | 0x40 =
        // 0x55.
        newF |= Unsafe.BitCast<bool, byte>(emulator.A == 0x00) << 6; // SZ5H3PN

        emulator.F = (byte)newF;
    #line default

        return emulator.CompleteInstruction(true);
    }

    /// <summary>
    /// Relative jump taken only when the Z flag is set; the offset is read first, whichever path
    /// follows.
    /// </summary>
    private static int JR_Z_d_DD_28<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

    #line 12 "Z80/Instructions/Jumps/JR_Z_d.Doc.cs"
        emulator.address = emulator.PC;
        var newPC = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
    #line default

    #line 18 "Z80/Instructions/Jumps/JR_Z_d.Doc.cs"
        // Z clear means not taken: PC moves past the offset, WZ stays as it was, and tStates 3 is
        // passed.
        if ((emulator.F & 0x40) == 0)
        {
            emulator.PC = newPC;
            return emulator.CompleteInstruction(tStates: 3);
        }
    #line default

    #line 26 "Z80/Instructions/Jumps/JR_Z_d.Doc.cs"
        newPC = (ushort)(newPC + (sbyte)emulator.data);
        emulator.WZ = newPC;
    #line default

    #line 29 "Z80/Instructions/Jumps/JR_Z_d.Doc.cs"
        emulator.PC = newPC;
    #line default

        return emulator.CompleteInstruction(tStates: 8);
    }
}
