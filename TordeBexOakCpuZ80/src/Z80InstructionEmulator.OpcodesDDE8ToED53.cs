/*
 * Implements one group of Z80 opcodes: the last entries of the DD-prefixed table and the first
 * entries of the ED-prefixed table. Each handler is a static generic method that takes the
 * emulator and a bus handler by ref. A handler first restores the unprefixed decode table. It then
 * drives memory or port access by setting address and data, calling OnActionRequired, and reading
 * the byte back from data. After that it updates registers, WZ and F. Most handlers finish through
 * CompleteInstruction; EI instead returns 0 itself. The two redirect handlers leave the ED or FD
 * table active for the next byte.
 */
using System.Buffers;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Returns only when P/V (bit 2 of F) is set; otherwise it finishes at once with 1 instead of 7
    /// as the CompleteInstruction argument. The pop reads the low byte at SP and the high byte at
    /// SP+1, then moves SP up by two, wrapping past 0xFFFF through unchecked ushort arithmetic.
    /// </summary>
    private static int RET_PE_DD_E8<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Each handler first puts the unprefixed table back, so the byte after this instruction is
        // decoded without the DD prefix; the redirect handlers then replace it.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        if ((emulator.F & 0x04) == 0)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;
        var spPlus1 = unchecked((ushort)(emulator.SP + 1));
        // The next line takes the byte from emulator.data, so the bus handler must have stored the
        // read value there before this call returns; the call must come before that read.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;
        emulator.address = spPlus1;
        spPlus1++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;
        // Little-endian: 0x34 at SP and 0x12 at SP+1 give PC = 0x1234.
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = spPlus1;
        // The W and Z halves also receive the return address.
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Jumps to the value held in IX itself, not to a word read from memory at IX; there is no bus
    /// access, so the handler only copies the register.
    /// </summary>
    private static int JP_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        unchecked { emulator.PC = emulator.IX; }
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Conditional jump taken when P/V is set. Both operand bytes are fetched either way, so pc
    /// always moves past them and WZ always receives nn.
    /// </summary>
    private static int JP_PE_DD_EA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        // When taken, pc is replaced by the little-endian operand: 0x00 then 0x80 gives 0x8000.
        // When not taken, pc stays on the byte after the operand.
        if ((emulator.F & 0x04) == 0x04)
        {
            pc = (ushort)((nn1 << 8) | nn);
        }

        emulator.PC = pc;
        emulator.W = nn1;
        emulator.Z = nn;
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Although it sits in the DD table, this handler swaps DE with HL, not with IX, exactly as the
    /// unprefixed exchange does.
    /// </summary>
    private static int EX_DE_HL_DD_EB<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var t = emulator.DE;
        emulator.DE = emulator.HL;
        emulator.HL = t;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Call taken when P/V is set. The operand is read in both cases. The not-taken path only skips
    /// past it and sets WZ, passing 6 instead of 13.
    /// </summary>
    private static int CALL_PE_nn_DD_EC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        if ((emulator.F & 0x04) == 0)
        {
            emulator.PC = pc;
            emulator.W = nn1;
            emulator.Z = nn;
            return emulator.CompleteInstruction(false, 6);
        }

        // Pushes the return address, high byte at SP-1 and low byte at SP-2. With SP = 0x0000 the
        // writes go to 0xFFFF and 0xFFFE through the unchecked wrap.
        var sp = unchecked((ushort)(emulator.SP - 1));
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        // pc is overwritten only after data has captured its low byte, so the pushed word is the
        // return address and not the call target.
        pc = (ushort)((nn1 << 8) | nn);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = nn1;
        emulator.Z = nn;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// For DD followed by ED, the DD prefix is dropped and the ED table is left active, so the next
    /// fetched byte is decoded as an ED-prefixed opcode.
    /// </summary>
    private static int DDED_Redirect<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.opcodeStepTable = OpcodeStepTablePrefixED;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// XORs A with the immediate byte at PC; PC moves past the operand before the bus read.
    /// </summary>
    private static int XOR_n_DD_EE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        unchecked { emulator.PC++; }
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A = unchecked((byte)(emulator.A ^ emulator.data));
        // S, bit 5 and bit 3 are copied from the result. f is rebuilt from scratch, so H, N and C
        // end up zero.
        var f = emulator.A & 0xA8;
        // Parity: P/V is set when the result has an even number of 1 bits. For A = 0x03, PopCount
        // is 2; ~2 ends in a 0 bit, so & 1 gives 1, which is shifted to bit 2.
        f = unchecked(f | ((~BitOperations.PopCount(emulator.A) & 1) << 2));
        // BitCast of the bool yields 1 or 0; shifting it to bit 6 forms the zero flag.
        f = unchecked(f | (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6));
        emulator.F = unchecked((byte)f);
        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Restart to 0x0028. It pushes the PC high byte at SP-1 and the low byte at SP-2, then jumps
    /// with WZ set to the same vector.
    /// </summary>
    private static int RST_0x28_DD_EF<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var sp = unchecked((ushort)(emulator.SP - 1));
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        // PC changes before the second write, but data already holds the old PCL, so the pushed
        // low byte is still the return address.
        emulator.PC = 0x28;
        emulator.WZ = 0x0028;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Returns only when S (bit 7 of F) is clear; the pop is the same as in the other conditional
    /// returns.
    /// </summary>
    private static int RET_P_DD_F0<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        if ((emulator.F & 0x80) == 0x80)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;
        var spPlus1 = unchecked((ushort)(emulator.SP + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;
        emulator.address = spPlus1;
        spPlus1++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = spPlus1;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Pops F from the lower address and A from the higher one, the mirror of PUSH AF below. F is
    /// taken verbatim, including bits 3 and 5.
    /// </summary>
    private static int POP_AF_DD_F1<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        var spPlus1 = unchecked((ushort)(emulator.SP + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.F = emulator.data;
        emulator.address = spPlus1;
        spPlus1++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A = emulator.data;
        emulator.SP = spPlus1;
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Jumps when S is clear; operand reads and WZ follow the other conditional jumps.
    /// </summary>
    private static int JP_P_DD_F2<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        if ((emulator.F & 0x80) == 0)
        {
            pc = (ushort)((nn1 << 8) | nn);
        }

        emulator.PC = pc;
        emulator.W = nn1;
        emulator.Z = nn;
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Clears both interrupt flip-flops; the RETN and RETI handlers later copy iff2 back into iff1.
    /// </summary>
    private static int DI_DD_F3<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.iff1 = false;
        emulator.iff2 = false;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Call taken when S is clear; otherwise the operand is only skipped.
    /// </summary>
    private static int CALL_P_nn_DD_F4<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        if ((emulator.F & 0x80) == 0x80)
        {
            emulator.PC = pc;
            emulator.W = nn1;
            emulator.Z = nn;
            return emulator.CompleteInstruction(false, 6);
        }

        var sp = unchecked((ushort)(emulator.SP - 1));
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        pc = (ushort)((nn1 << 8) | nn);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = nn1;
        emulator.Z = nn;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// Pushes A at SP-1 and F at SP-2, matching the order POP AF reads them back.
    /// </summary>
    private static int PUSH_AF_DD_F5<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var sp = unchecked((ushort)(emulator.SP - 1));
        emulator.address = sp;
        emulator.data = emulator.A;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.F;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// ORs A with the immediate byte. Flags are built as in the XOR handler: sign, bits 3/5, parity
    /// and zero, with H, N and C cleared.
    /// </summary>
    private static int OR_n_DD_F6<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        unchecked { emulator.PC++; }
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A = unchecked((byte)(emulator.A | emulator.data));
        var f = emulator.A & 0xA8;
        f = unchecked(f | ((~BitOperations.PopCount(emulator.A) & 1) << 2));
        f = unchecked(f | (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6));
        emulator.F = unchecked((byte)f);
        return emulator.CompleteInstruction(true, 3);
    }

    /// <summary>
    /// Restart to 0x0030, using the same push order and old-PCL capture as the other RST handlers.
    /// </summary>
    private static int RST_0x30_DD_F7<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var sp = unchecked((ushort)(emulator.SP - 1));
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        emulator.PC = 0x30;
        emulator.WZ = 0x0030;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Returns only when S is set.
    /// </summary>
    private static int RET_M_DD_F8<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        if ((emulator.F & 0x80) == 0)
        {
            return emulator.CompleteInstruction(false, 1);
        }

        emulator.address = emulator.SP;
        var spPlus1 = unchecked((ushort)(emulator.SP + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var low = emulator.data;
        emulator.address = spPlus1;
        spPlus1++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var high = emulator.data;
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = spPlus1;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Copies IX into SP with no bus access.
    /// </summary>
    private static int LD_SP_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.SP = emulator.IX;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Jumps when S is set.
    /// </summary>
    private static int JP_M_DD_FA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        if ((emulator.F & 0x80) == 0x80)
        {
            pc = (ushort)((nn1 << 8) | nn);
        }

        emulator.PC = pc;
        emulator.W = nn1;
        emulator.Z = nn;
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Sets both interrupt flip-flops. Unlike the other handlers it does not call
    /// CompleteInstruction: it clears Q, points address at the current PC and returns 0 itself.
    /// </summary>
    private static int EI_DD_FB<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.iff1 = true;
        emulator.iff2 = true;
        emulator.Q = 0;
        emulator.address = emulator.PC;
        return 0;
    }

    /// <summary>
    /// Call taken when S is set.
    /// </summary>
    private static int CALL_M_nn_DD_FC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        if ((emulator.F & 0x80) == 0)
        {
            emulator.PC = pc;
            emulator.W = nn1;
            emulator.Z = nn;
            return emulator.CompleteInstruction(false, 6);
        }

        var sp = unchecked((ushort)(emulator.SP - 1));
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        pc = (ushort)((nn1 << 8) | nn);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = nn1;
        emulator.Z = nn;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }

    /// <summary>
    /// For DD followed by FD, the FD table is left active, so the next byte is decoded under the FD
    /// prefix instead of DD.
    /// </summary>
    private static int DDFD_Redirect<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.opcodeStepTable = OpcodeStepTablePrefixFD;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Compares A with the immediate byte by subtracting without storing the result; only F is
    /// written and A keeps its value.
    /// </summary>
    private static int CP_n_DD_FE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        unchecked { emulator.PC++; }
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var a = emulator.A;
        var n = emulator.data;
        // diff is an int, so a borrow makes it negative with every bit above 7 set. For A = 0x10
        // and n = 0x20, diff = -0x10: bit 8 gives C and bit 7 gives S.
        var diff = unchecked(a - n);
        // N is forced on. Bits 3 and 5 are copied from the operand n, not from the difference.
        var f = 0x02 | (n & 0x28) | (diff & 0x0080) | unchecked((diff >> 8) & 0x0001);
        // Overflow occurs when A and n differ in sign and the result's sign differs from A; the
        // masked bit 7 shifts down to bit 2.
        f |= ((n ^ a) & (diff ^ a) & 0x80) >> 5;
        // Bit 4 of a ^ n ^ diff is the borrow out of the low nibble, used as H.
        f |= (a ^ n ^ diff) & 0x10;
        f |= Unsafe.BitCast<bool, byte>(diff == 0) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 3);
    }

    private static int RST_0x38_DD_FF<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var sp = unchecked((ushort)(emulator.SP - 1));
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        emulator.PC = 0x38;
        emulator.WZ = 0x0038;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }

    /// <summary>
    /// Reads port BC into B; the full 16-bit BC goes on the address, and WZ becomes BC+1, wrapping
    /// past 0xFFFF.
    /// </summary>
    private static int IN_B_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        unchecked { emulator.WZ = (ushort)(emulator.BC + 1); }
        emulator.B = emulator.data;
        var f = emulator.data & 0xA8;
        // Carry is kept from the old F. H and N come out clear. S, bits 3/5, parity and zero are
        // taken from the byte read.
        f |= emulator.F & 0x01;
        f = unchecked(f | ((~BitOperations.PopCount(emulator.data) & 1) << 2));
        f = unchecked(f | (Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6));
        emulator.F = unchecked((byte)f);
        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// Writes B to port BC, then sets WZ to BC+1.
    /// </summary>
    private static int OUT_B_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.B;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        unchecked { emulator.WZ = (ushort)(emulator.BC + 1); }
        return emulator.CompleteInstruction(false, 4);
    }

    /// <summary>
    /// 16-bit subtract with borrow, done in int so that a borrow out shows as a negative sum.
    /// </summary>
    private static int SBC_HL_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var hl = emulator.HL;
        var bc = emulator.BC;
        // For HL = 0x0000, BC = 0x0001 and carry 0: sum = -1, so HL becomes 0xFFFF with C and S
        // set and Z clear.
        var sum = hl - bc - (emulator.F & 0x01);
        var sum16 = sum & 0xFFFF;
        var h = sum >> 8;
        unchecked { emulator.HL = (ushort)sum; }
        // WZ receives the old HL plus one, not the result.
        unchecked { emulator.WZ = (ushort)(hl + 1); }
        // h is the result's high byte, so S, bit 5 and bit 3 come from result bits 15, 13 and 11;
        // N is forced on.
        var f = 0x02 | (h & 0xA8);
        f |= (sum >> 16) & 0x01;
        // Overflow occurs when HL and BC differ in sign and the result's sign differs from HL; bit
        // 15 shifts down to bit 2.
        f |= ((hl ^ bc) & (sum ^ hl) & 0x8000) >> 13;
        // H is the borrow into bit 12, read from bit 12 of hl ^ bc ^ sum and shifted to bit 4.
        f |= ((hl ^ bc ^ sum) & 0x1000) >> 8;
        // Zero is tested on the masked 16-bit value, because sum itself may be negative.
        f |= Unsafe.BitCast<bool, byte>(sum16 == 0) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Stores BC at the operand address, little-endian: C at nn, B at nn+1.
    /// </summary>
    private static int LD_nn_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        emulator.address = (ushort)((nn1 << 8) | nn);
        unchecked { emulator.data = emulator.C; }
        // When nn is 0xFFFF, the unchecked cast wraps nn+1 to 0x0000; the same value becomes WZ.
        var wz = unchecked((ushort)(((nn1 << 8) | nn) + 1));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.address = wz;
        // B is written as the high byte of BC.
        unchecked { emulator.data = (byte)(emulator.BC >> 8); }
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        // PC is committed only after both writes, pointing past the two operand bytes.
        emulator.PC = pc;
        emulator.WZ = wz;
        return emulator.CompleteInstruction(false, 12);
    }

    /// <summary>
    /// Negates A as 0 - A, working in an unchecked block so the byte wraps.
    /// </summary>
    private static int NEG<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        unchecked
        {
            var tmpA = emulator.A;
            emulator.A = (byte)(0 - emulator.A);
            // C is set for every nonzero input, since only 0 negates to 0. P/V is set only for a
            // 0x80 result, the one input that overflows. H is bit 4 of old A ^ new A. For A =
            // 0x01: result 0xFF, C = 1, 0x01 ^ 0xFF = 0xFE gives H = 1, and N is always 1.
            var f = 0x02 | (emulator.A & 0xA8) |
                    Unsafe.BitCast<bool, byte>(emulator.A != 0) |
                    (Unsafe.BitCast<bool, byte>(emulator.A == 0x80) << 2) |
                    (Unsafe.BitCast<bool, byte>(((tmpA ^ emulator.A) & 0x10) != 0) << 4) |
                    (Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6);
            emulator.F = (byte)f;
        }
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Pops PC the same way as RET, with the low byte at SP and the high byte at SP+1, and sets WZ
    /// to it. It then copies iff2 into iff1.
    /// </summary>
    private static int RETN<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        var spPlus1 = unchecked((ushort)(emulator.SP + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var l = emulator.data;
        emulator.address = spPlus1;
        spPlus1++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var h = emulator.data;
        emulator.PC = (ushort)((h << 8) | l);
        emulator.iff1 = emulator.iff2;
        emulator.SP = spPlus1;
        emulator.W = h;
        emulator.Z = l;
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Sets the stored interrupt mode to 0.
    /// </summary>
    private static int IM_0<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.im = 0;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Copies A into I.
    /// </summary>
    private static int LD_I_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.I = emulator.A;
        return emulator.CompleteInstruction(false, 1);
    }

    /// <summary>
    /// Same as the IN B,(C) handler, but the byte lands in C. Flags are computed from data, which
    /// holds the same byte.
    /// </summary>
    private static int IN_C_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        unchecked { emulator.WZ = (ushort)(emulator.BC + 1); }
        emulator.C = emulator.data;
        var f = emulator.data & 0xA8;
        f |= emulator.F & 0x01;
        f = unchecked(f | ((~BitOperations.PopCount(emulator.data) & 1) << 2));
        f = unchecked(f | (Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6));
        emulator.F = unchecked((byte)f);
        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// Writes C to port BC, then sets WZ to BC+1.
    /// </summary>
    private static int OUT_C_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.C;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        unchecked { emulator.WZ = (ushort)(emulator.BC + 1); }
        return emulator.CompleteInstruction(false, 4);
    }

    /// <summary>
    /// 16-bit add with carry done in int; bit 16 of sum is the carry out.
    /// </summary>
    private static int ADC_HL_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var hl = emulator.HL;
        var bc = emulator.BC;
        var sum = hl + bc + (emulator.F & 0x01);
        var sum16 = sum & 0xFFFF;
        var h = sum >> 8;
        unchecked { emulator.HL = (ushort)sum; }
        unchecked { emulator.WZ = (ushort)(hl + 1); }
        // The 0x02 bit is absent here, so N ends clear, unlike in the SBC handlers.
        var f = h & 0xA8;
        // Shift binds tighter than &, so this is (sum >> 16) & 1.
        f |= sum >> 16 & 0x0001;
        // Overflow occurs when the result's sign differs from both operands. For HL = 0x7FFF, BC =
        // 0x0001 and carry 0, sum = 0x8000 sets P/V and S. Bit 12 of 0x7FFF ^ 0x8000 ^ 0x0001 =
        // 0xFFFE is set, so H is set too.
        f |= ((sum ^ hl) & (sum ^ bc) & 0x8000) >> 13;
        f |= ((hl ^ sum ^ bc) & 0x1000) >> 8;
        f = unchecked(f | (Unsafe.BitCast<bool, byte>(sum16 == 0) << 6));
        emulator.F = unchecked((byte)f);
        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Loads BC from memory: the low byte from nn into C and the high byte from nn+1 into B. WZ
    /// receives nn+1, wrapping at 0xFFFF.
    /// </summary>
    private static int LD_BC_nn_ED_4B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        emulator.address = (ushort)((nn1 << 8) | nn);
        var wz = unchecked((ushort)(((nn1 << 8) | nn) + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var l = emulator.data;
        emulator.address = wz;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var h = emulator.data;
        emulator.PC = pc;
        emulator.WZ = wz;
        emulator.BC = (ushort)((h << 8) | l);
        return emulator.CompleteInstruction(false, 12);
    }

    /// <summary>
    /// Performs the same pop, WZ update and iff2-to-iff1 copy as the RETN handler.
    /// </summary>
    private static int RETI<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        var spPlus1 = unchecked((ushort)(emulator.SP + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var l = emulator.data;
        emulator.address = spPlus1;
        spPlus1++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var h = emulator.data;
        emulator.PC = (ushort)((h << 8) | l);
        emulator.iff1 = emulator.iff2;
        emulator.SP = spPlus1;
        emulator.W = h;
        emulator.Z = l;
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Copies all eight bits of A into R.
    /// </summary>
    private static int LD_R_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.R = emulator.A;
        return emulator.CompleteInstruction(false, 1);
    }

    /// <summary>
    /// Reads port BC into D, with flags built as in IN B,(C) and carry kept.
    /// </summary>
    private static int IN_D_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        unchecked { emulator.WZ = (ushort)(emulator.BC + 1); }
        emulator.D = emulator.data;
        var f = emulator.data & 0xA8;
        f |= emulator.F & 0x01;
        f = unchecked(f | ((~BitOperations.PopCount(emulator.data) & 1) << 2));
        f = unchecked(f | (Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6));
        emulator.F = unchecked((byte)f);
        return emulator.CompleteInstruction(true, 4);
    }

    /// <summary>
    /// Writes D to port BC, then sets WZ to BC+1.
    /// </summary>
    private static int OUT_D_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.D;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        unchecked { emulator.WZ = (ushort)(emulator.BC + 1); }
        return emulator.CompleteInstruction(false, 4);
    }

    /// <summary>
    /// Same as SBC HL,BC with DE as the subtrahend; the flag rules and the borrow example carry
    /// over unchanged.
    /// </summary>
    private static int SBC_HL_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        var hl = emulator.HL;
        var de = emulator.DE;
        var sum = hl - de - (emulator.F & 0x01);
        var sum16 = sum & 0xFFFF;
        var h = sum >> 8;
        unchecked { emulator.HL = (ushort)sum; }
        unchecked { emulator.WZ = (ushort)(hl + 1); }
        var f = 0x02 | (h & 0xA8);
        f |= (sum >> 16) & 0x01;
        f |= ((hl ^ de) & (sum ^ hl) & 0x8000) >> 13;
        f |= ((hl ^ de ^ sum) & 0x1000) >> 8;
        f |= Unsafe.BitCast<bool, byte>(sum16 == 0) << 6;
        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Stores DE at the operand address, little-endian: E at nn, D at nn+1. WZ becomes nn+1 and PC
    /// moves past the operand after both writes.
    /// </summary>
    private static int LD_nn_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        var pc = unchecked((ushort)(emulator.PC + 1));
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var nn1 = emulator.data;
        emulator.address = (ushort)((nn1 << 8) | nn);
        emulator.data = emulator.E;
        var wz = unchecked((ushort)(((nn1 << 8) | nn) + 1));
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.address = wz;
        emulator.data = emulator.D;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.WZ = wz;
        return emulator.CompleteInstruction(false, 12);
    }
}
