/*
 * Implements the Z80 instructions reached after a DD prefix for opcodes C4 through E7, with one
 * static generic handler per opcode that works on a Z80InstructionEmulator and a bus handler
 * passed by ref. Every handler first points opcodeStepTable back at OpcodeStepTableNoPrefix. Each
 * memory or I/O access loads emulator.address (and emulator.data for writes) and calls
 * handler.OnActionRequired; a read byte is taken from emulator.data once the call returns.
 * Registers, SP, PC and WZ (or its W and Z halves) are written back, and each handler returns the
 * result of CompleteInstruction. Only POP_IX, EX_SP_IX and PUSH_IX touch IX; the rest work on A,
 * BC, DE, HL, F, PC and SP.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// A Z80 processor instruction emulator.
/// </summary>
public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Conditional call made only when the Z flag (bit 6 of F) is clear. Both operand bytes are
    /// fetched from PC and PC+1 whatever the flag, so on the skipped path PC still ends two bytes
    /// further on and W and Z still hold the operand. The two paths pass different values to
    /// CompleteInstruction: 6 when the call is skipped, 13 when it is made.
    /// </summary>
    static int CALL_NZ_nn_DD_C4<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // Resetting the step table here means the next opcode is looked up in the no-prefix table
        // rather than carrying this prefix forward.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        // pc is a local working copy; emulator.PC is written only at the end, after the operand
        // reads and any stack writes. The ushort cast wraps, so an operand starting at 0xFFFF has
        // its high byte read from 0x0000.
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 64) == 64)
        {
            emulator.PC = pc;
            emulator.W = high;
            emulator.Z = low;
            return emulator.CompleteInstruction(false, 6);
        }
        // Pushes the return address high byte first at SP-1, then low byte at SP-2, leaving the
        // word little-endian on the stack. Example: PC 0x1000 on entry, operand bytes 0x34 0x12,
        // SP 0xFFFE: 0x10 goes to 0xFFFD, 0x02 to 0xFFFC, then PC becomes 0x1234 and SP 0xFFFC.
        // With SP 0x0000 the writes wrap to 0xFFFF and 0xFFFE.
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        // The low return byte is copied into data before pc is overwritten with the target on the
        // next line; swapping those two lines would push the target's low byte instead.
        emulator.data = (byte)pc;
        pc = (ushort)((high << 8) | low);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }
    
    /// <summary>
    /// Writes B at SP-1 and C at SP-2; SP is lowered by two only after both writes, so SP 0x0000
    /// writes at 0xFFFF and 0xFFFE and ends at 0xFFFE.
    /// </summary>
    static int PUSH_BC_DD_C5<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.B;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.C;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Adds the immediate byte at PC to A and advances PC. The sum is kept as an int so bit 8
    /// survives as the carry; N (bit 1) is never set because flags starts from result bits only. In
    /// this file, only the five ALU handlers pass true to CompleteInstruction.
    /// </summary>
    static int ADD_A_n_DD_C6<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte a = emulator.A;
        byte operand = emulator.data;
        int result = a + operand;
        emulator.A = (byte)result;
        // Bits 7, 5 and 3 of F copy the same bits of the 9-bit result; the next line puts bit 8 of
        // the sum into carry (bit 0).
        int flags = (result & (128 | 32 | 8));
        flags |= (result >> 8) & 1;
        // Overflow is set when the result's sign differs from both inputs; shifting by 5 moves bit
        // 7 down to the P/V position, bit 2. Example: A 0x7F plus 0x01 gives 0x80;
        // (0x80^0x7F)&(0x80^0x01)&0x80 is 0x80, shifted to 0x04.
        flags |= ((result ^ a) & (result ^ operand) & 0x80) >> (7 - 2);
        // Bit 4 of a^operand^result is the carry out of bit 3 into bit 4, which becomes the
        // half-carry flag. For 0x7F plus 0x01 this is 0x10, so F ends as 0x80|0x10|0x04 = 0x94.
        flags |= (a ^ operand ^ result) & (1 << 4);
        // Zero is tested on the stored 8-bit A, not on the int sum: 0xFF plus 0x01 gives 0x100, so
        // A is 0 and F is 0x40|0x10|0x01 = 0x51.
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 3);
    }
    
    /// <summary>
    /// Pushes PC as it stands on entry (high byte to SP-1, low to SP-2), then sets both PC and WZ
    /// to the fixed address 0x00.
    /// </summary>
    static int RST_0x00_DD_C7<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        // PC changes before the second write, but PCL was already copied into data on the previous
        // line, so the old low byte is still the one stored.
        emulator.PC = 0x00;
        emulator.WZ = 0x00;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Returns only when Z (bit 6) is set. If it is clear, CompleteInstruction is called with 1 and
    /// no bus access happens.
    /// </summary>
    static int RET_Z_DD_C8<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        if ((emulator.F & 64) == 0)
        {
            return emulator.CompleteInstruction(false, 1);
        }
        // Pops low byte from SP and high byte from SP+1; SP rises by two. Example: SP 0xFFFC
        // holding 0x02, 0x10 gives PC 0x1002 and SP 0xFFFE. With SP 0xFFFF the high byte is read
        // from 0x0000 and SP ends at 0x0001.
        emulator.address = emulator.SP;
        ushort sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        // The popped address goes to PC and is also mirrored into W and Z.
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = sp;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Unconditional return using the same pop as the taken path of the conditional returns, but it
    /// passes 6 to CompleteInstruction where they pass 7.
    /// </summary>
    static int RET_DD_C9<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        ushort sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = sp;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 6);
    }
    
    /// <summary>
    /// Both operand bytes are always read. The jump happens only when Z is set; otherwise PC ends
    /// just past the operand. W and Z take the operand in both cases.
    /// </summary>
    static int JP_Z_DD_CA<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 64) == 64)
        {
            pc = (ushort)((high << 8) | low);
        }
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 6);
    }
    
    /// <summary>
    /// Same sequence as the NZ call above with the test inverted: the call is skipped when Z is
    /// clear.
    /// </summary>
    static int CALL_Z_nn_DD_CC<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 64) == 0)
        {
            emulator.PC = pc;
            emulator.W = high;
            emulator.Z = low;
            return emulator.CompleteInstruction(false, 6);
        }
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        pc = (ushort)((high << 8) | low);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }
    
    /// <summary>
    /// Unconditional call with the same operand fetch, push order and final register writes as the
    /// taken path of the conditional calls.
    /// </summary>
    static int CALL_nn_DD_CD<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        pc = (ushort)((high << 8) | low);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }
    
    /// <summary>
    /// Like ADD, but adds the carry flag (F bit 0) as a third term, so the sum can reach 0x1FF and
    /// bit 8 still yields the new carry. The overflow and half-carry formulas match ADD, applied to
    /// a result that includes the carry-in. Example: A 0xFF, n 0xFF, carry 1 gives 0x1FF, A 0xFF, F
    /// = 0xA8|0x10|0x01 = 0xB9.
    /// </summary>
    static int ADC_A_n_DD_CE<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte a = emulator.A;
        byte operand = emulator.data;
        int result = a + operand + (emulator.F & 1);
        emulator.A = (byte)result;
        int flags = (result & (128 | 32 | 8));
        flags |= (result >> 8) & 1;
        flags |= ((result ^ a) & (result ^ operand) & 0x80) >> (7 - 2);
        flags |= (a ^ operand ^ result) & (1 << 4);
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 3);
    }
    
    /// <summary>
    /// Same push and jump as the 0x00 restart, with 0x08 as the address loaded into PC and WZ.
    /// </summary>
    static int RST_0x08_DD_CF<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        emulator.PC = 0x08;
        emulator.WZ = 0x08;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Returns only when carry (bit 0) is clear; when it is set, only CompleteInstruction is called
    /// with 1.
    /// </summary>
    static int RET_NC_DD_D0<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        if ((emulator.F & 1) == 1)
        {
            return emulator.CompleteInstruction(false, 1);
        }
        emulator.address = emulator.SP;
        ushort sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = sp;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Reads the low byte from SP and the high byte from SP+1, raises SP by two, and assembles DE
    /// as high:low. W and Z are left alone.
    /// </summary>
    static int POP_DE_DD_D1<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        ushort sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        emulator.SP = sp;
        emulator.DE = (ushort)((high << 8) | low);
        return emulator.CompleteInstruction(false, 6);
    }
    
    /// <summary>
    /// Jumps to the operand only when carry is clear; the operand is read and copied to W and Z
    /// either way.
    /// </summary>
    static int JP_NC_DD_D2<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 1) == 0)
        {
            pc = (ushort)((high << 8) | low);
        }
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 6);
    }
    
    /// <summary>
    /// The port address is formed with A as the high byte and the immediate byte n as the low byte,
    /// and A is also the value written on the IOWrite access.
    /// </summary>
    static int OUT_n_A_DD_D3<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte portLow = emulator.data;
        byte portHigh = emulator.A;
        emulator.address = (ushort)((portHigh << 8) | portLow);
        emulator.data = emulator.A;
        handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);
        // portLow is a byte, so the increment wraps without carrying into W: with n 0xFF and A
        // 0x12, W becomes 0x12 and Z 0x00.
        portLow++;
        emulator.W = portHigh;
        emulator.Z = portLow;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Makes the call only when carry is clear; when it is set, PC and WZ are updated as on the
    /// other skipped calls.
    /// </summary>
    static int CALL_NC_nn_DD_D4<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 1) == 1)
        {
            emulator.PC = pc;
            emulator.W = high;
            emulator.Z = low;
            return emulator.CompleteInstruction(false, 6);
        }
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        pc = (ushort)((high << 8) | low);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }
    
    /// <summary>
    /// Writes D at SP-1 and E at SP-2, then lowers SP by two.
    /// </summary>
    static int PUSH_DE_DD_D5<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.D;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.E;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Subtracts the immediate byte from A. flags starts with bit 1 (N) set, since every
    /// subtraction sets it here.
    /// </summary>
    static int SUB_n_DD_D6<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte a = emulator.A;
        byte operand = emulator.data;
        // The int result can go negative; because >> on int is arithmetic, (result >> 8) & 1 is 1
        // for any borrow. Example: A 0x10 minus 0x20 gives -16, so A is 0xF0, carry 1, bits 7/5/3
        // give 0xA0, and there is no half borrow or overflow. F = 0xA0|0x02|0x01 = 0xA3.
        int result = a - operand;
        emulator.A = (byte)result;
        int flags = (1 << 1);
        flags |= (result & (128 | 32 | 8));
        flags |= (result >> 8) & 1;
        // Subtraction overflow needs inputs of different sign and a result whose sign differs from
        // A; the result is shifted into bit 2 as in ADD.
        flags |= ((a ^ operand) & (result ^ a) & 0x80) >> (7 - 2);
        flags |= (a ^ operand ^ result) & (1 << 4);
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 3);
    }
    
    /// <summary>
    /// Same push and jump as the other restarts, with 0x10 as the address loaded into PC and WZ.
    /// </summary>
    static int RST_0x10_DD_D7<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        emulator.PC = 0x10;
        emulator.WZ = 0x10;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Returns only when carry is set; otherwise only CompleteInstruction is called with 1.
    /// </summary>
    static int RET_C_DD_D8<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        if ((emulator.F & 1) == 0)
        {
            return emulator.CompleteInstruction(false, 1);
        }
        emulator.address = emulator.SP;
        ushort sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = sp;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Exchanges BC, DE and HL with their shadow copies through one temporary. AF, IX, SP and PC
    /// are untouched, no bus access is made, and CompleteInstruction receives 0.
    /// </summary>
    static int EXX_DD_D9<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort temp = emulator.Shadow_BC;
        emulator.Shadow_BC = emulator.BC;
        emulator.BC = temp;
        temp = emulator.Shadow_DE;
        emulator.Shadow_DE = emulator.DE;
        emulator.DE = temp;
        temp = emulator.Shadow_HL;
        emulator.Shadow_HL = emulator.HL;
        emulator.HL = temp;
        return emulator.CompleteInstruction(false, 0);
    }
    
    /// <summary>
    /// Jumps to the operand only when carry is set; W and Z take the operand either way.
    /// </summary>
    static int JP_C_DD_DA<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 1) == 1)
        {
            pc = (ushort)((high << 8) | low);
        }
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 6);
    }
    
    /// <summary>
    /// Reads the immediate port byte n, then performs an IORead at address A:n. Flags are not
    /// changed.
    /// </summary>
    static int IN_A_n_DD_DB<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte portLow = emulator.data;
        byte portHigh = emulator.A;
        emulator.address = (ushort)((portHigh << 8) | portLow);
        // data is preloaded with A before the IORead; whatever emulator.data holds after the call
        // becomes the new A.
        emulator.data = emulator.A;
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);
        emulator.A = emulator.data;
        // WZ is incremented as a full 16-bit value, so the carry reaches the high byte: A 0x12 and
        // n 0xFF give WZ 0x1300. This differs from the OUT handler above, where only Z wraps.
        emulator.WZ = (ushort)(((portHigh << 8) | portLow) + 1);
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Makes the call only when carry is set; otherwise PC steps past the operand and W and Z take
    /// it.
    /// </summary>
    static int CALL_C_nn_DD_DC<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 1) == 0)
        {
            emulator.PC = pc;
            emulator.W = high;
            emulator.Z = low;
            return emulator.CompleteInstruction(false, 6);
        }
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        pc = (ushort)((high << 8) | low);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }
    
    /// <summary>
    /// Like SUB, but also subtracts the carry flag. Example: A 0x00, n 0x00, carry 1 gives -1, so A
    /// is 0xFF and F = 0xA8|0x10|0x02|0x01 = 0xBB.
    /// </summary>
    static int SBC_n_DD_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte a = emulator.A;
        byte operand = emulator.data;
        int result = a - operand - (emulator.F & 1);
        emulator.A = (byte)result;
        int flags = (1 << 1);
        flags |= (result & (128 | 32 | 8));
        flags |= (result >> 8) & 1;
        flags |= ((a ^ operand) & (result ^ a) & 0x80) >> (7 - 2);
        flags |= (a ^ operand ^ result) & (1 << 4);
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 3);
    }
    
    /// <summary>
    /// Same push and jump as the other restarts, with 0x18 as the address loaded into PC and WZ.
    /// </summary>
    static int RST_0x18_DD_DF<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        emulator.PC = 0x18;
        emulator.WZ = 0x18;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Returns only when the parity/overflow flag (bit 2 of F) is clear; when it is set, no stack
    /// read is made.
    /// </summary>
    static int RET_PO_DD_E0<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        if ((emulator.F & 4) == 4)
        {
            return emulator.CompleteInstruction(false, 1);
        }
        emulator.address = emulator.SP;
        ushort sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        emulator.PC = (ushort)((high << 8) | low);
        emulator.SP = sp;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// Pops the low byte from SP and the high byte from SP+1 into IX, raising SP by two; W and Z
    /// are left alone.
    /// </summary>
    static int POP_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        ushort sp = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = sp;
        sp++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        emulator.SP = sp;
        emulator.IX = (ushort)((high << 8) | low);
        return emulator.CompleteInstruction(false, 6);
    }
    
    /// <summary>
    /// Jumps to the operand only when bit 2 of F is clear; W and Z take the operand either way.
    /// </summary>
    static int JP_PO_DD_E2<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 4) == 0)
        {
            pc = (ushort)((high << 8) | low);
        }
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 6);
    }
    
    /// <summary>
    /// Swaps IX with the word at SP while SP itself stays unchanged. It reads the low byte at SP
    /// and the high byte at SP+1, writes IXH at SP+1 and IXL at SP, and only then loads IX. IX must
    /// be loaded last because the writes still need its old halves. W and Z also receive the old
    /// stack word.
    /// </summary>
    static int EX_SP_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = (ushort)(emulator.SP + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        // No address reset is needed before this write, because address still holds SP+1 from the
        // second read; the IXL write then resets it to SP.
        emulator.data = emulator.IXH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.address = emulator.SP;
        emulator.data = emulator.IXL;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.IX = (ushort)((high << 8) | low);
        emulator.W = high;
        emulator.Z = low;
        return emulator.CompleteInstruction(false, 15);
    }
    
    /// <summary>
    /// Makes the call only when bit 2 of F is clear; when it is set, the skipped path passes 6 to
    /// CompleteInstruction.
    /// </summary>
    static int CALL_PO_nn_DD_E4<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        ushort pc = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte low = emulator.data;
        emulator.address = pc;
        pc++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        byte high = emulator.data;
        if ((emulator.F & 4) == 4)
        {
            emulator.PC = pc;
            emulator.W = high;
            emulator.Z = low;
            return emulator.CompleteInstruction(false, 6);
        }
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = (byte)(pc >> 8);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = (byte)pc;
        pc = (ushort)((high << 8) | low);
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.PC = pc;
        emulator.W = high;
        emulator.Z = low;
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 13);
    }
    
    /// <summary>
    /// Writes IXH at SP-1 and IXL at SP-2, then lowers SP by two.
    /// </summary>
    static int PUSH_IX<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.IXH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.IXL;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
    
    /// <summary>
    /// ANDs A with the immediate byte. flags starts with only bit 4, so half-carry is always set
    /// and N and carry are always cleared.
    /// </summary>
    static int AND_n_DD_E6<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.A &= emulator.data;
        int flags = (1 << 4);
        flags |= emulator.A & ((1 << 7) | (1 << 5) | (1 << 3));
        // PopCount gives the number of set bits in A; inverting and keeping bit 0 yields 1 for an
        // even count, which is placed in bit 2. Example: 0x3C AND 0x0F gives 0x0C, which has two
        // set bits, so F = 0x10|0x08|0x04 = 0x1C.
        flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)flags;
        return emulator.CompleteInstruction(true, 3);
    }
    
    /// <summary>
    /// Same push and jump as the other restarts, with 0x20 as the address loaded into PC and WZ.
    /// </summary>
    static int RST_0x20_DD_E7<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        ushort sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        emulator.PC = 0x20;
        emulator.WZ = 0x20;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        emulator.SP = sp;
        return emulator.CompleteInstruction(false, 7);
    }
}
