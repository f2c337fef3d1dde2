/*
 * Emulates the FD-prefixed Z80 instructions from 0x2A to 0x94 that work on IY, its halves IYH and
 * IYL, or the memory byte at IY plus a signed displacement. Each handler is a static generic
 * method that receives the emulator and a bus handler, and each first switches opcodeStepTable
 * back to the unprefixed table. Operands and memory bytes are fetched by setting emulator.address,
 * sending a MemoryRead request to the handler, and then taking emulator.data as the byte read.
 * Writes load emulator.address and emulator.data first and then send a MemoryWrite request. Flags
 * are built into F bit by bit in the Z80 layout (S 0x80, Z 0x40, H 0x10, P/V 0x04, N 0x02, C 0x01,
 * with bits 5 and 3 copied from results). Every handler ends by returning CompleteInstruction,
 * passing true only when it has written F.
 */
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
    #region 0x2A
    /// <summary>
    /// Loads IY from the two bytes stored at the 16-bit address nn that follows the opcode. On
    /// entry PC must point at the low byte of nn, and it ends up two bytes further on. Example:
    /// operand bytes 0x34, 0x12 give nn = 0x1234, IYL is read from 0x1234 and IYH from 0x1235, and
    /// WZ ends as 0x1235.
    /// </summary>
    private static int LD_IY_nn_FD_2A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        // Restoring the unprefixed table first means the FD prefix affects only this instruction,
        // and the next opcode byte is decoded without it.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;

        // The address of the second operand byte is computed now, but PC is not written back until
        // both operand reads are done. The ushort cast wraps 0xFFFF + 1 to 0x0000.
        var address = (ushort)(emulator.PC + 1);
        // The request is given the current address and data, and the code afterwards reads
        // emulator.data as the fetched byte. For that reason emulator.address is always set before
        // each request in this file.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // The low byte has to be copied out now, because the next read puts the high byte into the
        // same emulator.data field.
        var low = emulator.data;
        emulator.address = address;
        // After this step the local address is PC + 2, the first byte past the instruction, and it
        // becomes the new PC.
        address++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The byte from the second read is the high byte and the byte from the first is the low
        // byte, which is little-endian order.
        var nn = (ushort)(emulator.data << 8 | low);

        emulator.address = nn;
        // Because of the ushort cast, nn = 0xFFFF makes the high byte come from 0x0000 and not
        // from 0x10000.
        var nnPlus1 = (ushort)(nn + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // IYL and IYH here are local variables, not the register halves, so IY does not change
        // until both bytes have been read.
        var IYL = emulator.data;

        emulator.address = nnPlus1;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        var IYH = emulator.data;

        emulator.PC = address;
        // WZ is left at nn + 1, the address of the last byte read.
        emulator.WZ = nnPlus1;
        emulator.IY = (ushort)(IYH << 8 | IYL);

        // The false argument matches the fact that this handler never writes F. The second
        // argument differs from one instruction to another.
        return emulator.CompleteInstruction(false, 12);
    }
    #endregion

    #region 0x2B
    /// <summary>
    /// Decrements the whole 16-bit IY without touching any flag. Since IY is a ushort, 0x0000 wraps
    /// to 0xFFFF.
    /// </summary>
    private static int DEC_IY<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IY--;
        return emulator.CompleteInstruction(false, 2);
    }
    #endregion

    #region 0x2C
    /// <summary>
    /// Increments IYL and rebuilds F: carry is kept from the old F and N is left clear.
    /// </summary>
    private static int INC_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL++;

        // Bits 5 and 3 of F are copied from the same bits of the new value.
        int result = emulator.IYL & 0x28;
        result |= emulator.F & 0x01;
        // P/V (bit 2) is set only when 0x7F steps to 0x80, the one increment that overflows as a
        // signed byte.
        result |= (Unsafe.BitCast<bool, byte>(emulator.IYL == 0x80) << 2);
        // H (bit 4) is set when the low nibble rolls over from 0xF to 0x0. Example: 0x7F becomes
        // 0x80, setting S, H and P/V, so F is 0x94 plus the old carry.
        result |= (Unsafe.BitCast<bool, byte>((emulator.IYL & 0x0F) == 0x00) << 4);
        // Z is set only when 0xFF wraps around to 0x00.
        result |= (Unsafe.BitCast<bool, byte>(emulator.IYL == 0x00) << 6);
        result |= (emulator.IYL & 0x80);

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }
    #endregion

    #region 0x2D
    /// <summary>
    /// The decrement form of the previous handler: N (0x02) is always set and carry is kept from
    /// the old F.
    /// </summary>
    private static int DEC_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL--;

        int result = 0x02;
        result |= emulator.IYL & 0x28;
        result |= emulator.F & 0x01;
        // Signed overflow in a decrement happens only when 0x80 drops to 0x7F.
        result |= (Unsafe.BitCast<bool, byte>(emulator.IYL == 0x7F) << 2);
        // A borrow out of the low nibble leaves that nibble at 0xF. Example: 0x80 becomes 0x7F,
        // giving 0x02 | 0x28 | 0x04 | 0x10 = 0x3E plus the old carry.
        result |= (Unsafe.BitCast<bool, byte>((emulator.IYL & 0x0F) == 0x0F) << 4);
        result |= (Unsafe.BitCast<bool, byte>(emulator.IYL == 0x00) << 6);
        result |= (emulator.IYL & 0x80);

        emulator.F = (byte)result;

        return emulator.CompleteInstruction(true, 0);
    }
    #endregion
    #region 0x2E
    /// <summary>
    /// Loads the single immediate byte that follows the opcode into IYL. Its address is taken from
    /// PC before PC moves past it.
    /// </summary>
    private static int LD_IYL_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.IYL = emulator.data;
        return emulator.CompleteInstruction(false, 3);
    }
    #endregion

    #region 0x34
    /// <summary>
    /// A read-modify-write on the byte at IY + d: it fetches d, reads the byte, increments it, sets
    /// the flags by the same rules as INC IYL, and writes the byte back to the same address.
    /// </summary>
    private static int INC_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { 
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // d is saved in latch because the next read overwrites emulator.data.
        emulator.latch = emulator.data;
        // The displacement is signed. For example, d = 0xFE becomes -2, so IY = 0x1000 gives
        // 0x0FFE. The ushort cast wraps IY = 0xFFFF with d = 0x01 to 0x0000. WZ keeps the
        // effective address.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        // emulator.address stays at WZ through the write below, so the new value goes back to the
        // same byte that was read.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // The byte is incremented in place in emulator.data, which is the value the MemoryWrite
        // request below carries.
        emulator.data++;

        // The flag rules match INC IYL but are applied to the memory byte. For example, 0xFF
        // becomes 0x00, which sets Z and H and keeps the carry.
        int result = emulator.data & 0x28;
        result |= emulator.F & 0x01;
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0x80) << 2;
        result |= Unsafe.BitCast<bool, byte>((emulator.data & 0x0F) == 0x00) << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        result |= emulator.data & 0x80;

        emulator.F = (byte)result;

        // F is already updated before the write request is sent.
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 15);
    }
    #endregion

    #region 0x35
    /// <summary>
    /// Same read-modify-write sequence as INC (IY+d), but it decrements the byte and sets N.
    /// </summary>
    private static int DEC_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    { 
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.latch = emulator.data;
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // Example: 0x00 becomes 0xFF, giving S, H, bits 5 and 3, and N, so F is 0xBA plus the old
        // carry, with Z and P/V clear.
        emulator.data--;

        int result = 0x02;
        result |= emulator.data & 0x28;
        result |= emulator.F & 0x01;
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0x7F) << 2;
        result |= Unsafe.BitCast<bool, byte>((emulator.data & 0x0F) == 0x0F) << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0x00) << 6;
        result |= emulator.data & 0x80;

        emulator.F = (byte)result;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(true, 15);
    }
    #endregion

    #region 0x36
    /// <summary>
    /// Stores an immediate byte at IY + d. The instruction carries two operand bytes, first d and
    /// then n.
    /// </summary>
    private static int LD_IY_plus_d_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;

        // The local address points at n and, once incremented, at the byte after the instruction.
        var address = (ushort)(emulator.PC + 1);
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // latch keeps d because the next read replaces emulator.data with n.
        emulator.latch = emulator.data;
        emulator.address = address;
        address++;
        // After this read emulator.data holds n and nothing changes it again, so the MemoryWrite
        // below stores n.
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.latch);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
        
        // PC is moved past both operand bytes only after all bus requests are done.
        emulator.PC = address;
        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x39
    /// <summary>
    /// A 16-bit add of SP into IY that updates only H, N, C and bits 5 and 3 of F.
    /// </summary>
    private static int ADD_IY_SP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        var IY = emulator.IY;
        var SP = emulator.SP;
        // The int sum keeps bit 16 as the carry. For example, IY = 0x0FFF plus SP = 0x0001 gives
        // 0x1000.
        int result = IY + SP;
        int partialResult = result >> 8; // So we have F3 and F5 at the right bit positions.
        emulator.IY = (ushort)result;

        // WZ is taken from the saved copy of the old IY, because emulator.IY has already been
        // overwritten.
        emulator.WZ = (ushort)(IY + 1);

        int flags = partialResult & 0x28;
        // S, Z and P/V (mask 0xC4) come from the old F. N is cleared because bit 1 is not copied.
        flags |= emulator.F & 0xC4;
        // Carry is bit 16 of the sum, so 0xFFFF + 0x0001 = 0x10000 sets it.
        flags |= result >> 16 & 0x01;
        // H is the carry into bit 12. XORing both operands with the sum exposes that bit, and
        // shifting right by 8 moves it to bit 4. For 0x0FFF + 0x0001, (0x0FFF ^ 0x1000 ^ 0x0001) &
        // 0x1000 = 0x1000, so H is set.
        flags |= ((IY ^ result ^ SP) & 0x1000) >> 8;
        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 7);
    }
    #endregion

    #region 0x44
    /// <summary>
    /// A plain register copy with no bus request and no flag change. The other IYH and IYL copies
    /// below follow the same pattern.
    /// </summary>
    private static int LD_B_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.IYH;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x45
    private static int LD_B_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B = emulator.IYL;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x46
    /// <summary>
    /// Reads d, then reads the byte at IY + d into B. Unlike INC (IY+d), d is not kept in latch,
    /// because it is needed only to form WZ before the second read replaces emulator.data.
    /// </summary>
    private static int LD_B_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Example: IY = 0x2000 with d = 0x80, read as -128, reads from 0x1F80.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.B = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x4C
    private static int LD_C_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.IYH;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x4D
    private static int LD_C_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C = emulator.IYL;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x4E
    /// <summary>
    /// Same two-read sequence as LD B,(IY+d), with the result going to C.
    /// </summary>
    private static int LD_C_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        // Example: d = 0x7F adds 127, so IY = 0x2000 reads from 0x207F.
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.C = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x54
    private static int LD_D_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.IYH;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x55
    private static int LD_D_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D = emulator.IYL;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x56
    /// <summary>
    /// Same sequence as LD B,(IY+d), with the result going to D.
    /// </summary>
    private static int LD_D_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.D = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x5C
    private static int LD_E_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.IYH;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x5D
    private static int LD_E_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E = emulator.IYL;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x5E
    /// <summary>
    /// Same sequence as LD B,(IY+d), with the result going to E.
    /// </summary>
    private static int LD_E_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.E = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x60
    private static int LD_IYH_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x61
    private static int LD_IYH_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x62
    private static int LD_IYH_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x63
    private static int LD_IYH_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x64
    /// <summary>
    /// Copying IYH onto itself changes nothing, so this handler only restores the step table and
    /// completes.
    /// </summary>
    private static int LD_IYH_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x65
    private static int LD_IYH_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.IYL;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x67
    private static int LD_IYH_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYH = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x66
    /// <summary>
    /// Loads H itself, not IYH, from the byte at IY + d.
    /// </summary>
    private static int LD_H_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.H = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x68
    private static int LD_IYL_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.B;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x69
    private static int LD_IYL_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.C;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x6A
    private static int LD_IYL_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.D;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x6B
    private static int LD_IYL_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.E;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x6C
    private static int LD_IYL_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.IYH;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x6D
    /// <summary>
    /// Like LD IYH,IYH, this handler leaves every register as it was.
    /// </summary>
    private static int LD_IYL_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion
    #region 0x6E
    /// <summary>
    /// Loads L itself, not IYL, from the byte at IY + d.
    /// </summary>
    private static int LD_L_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.L = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x6F
    private static int LD_IYL_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.IYL = emulator.A;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x70
    /// <summary>
    /// Stores B at IY + d. emulator.data still holds d until WZ has been computed, and only then is
    /// it replaced with B.
    /// </summary>
    private static int LD_IY_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        // The write request takes its value from emulator.data, so B must be placed there before
        // the request.
        emulator.data = emulator.B;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion
    #region 0x71
    private static int LD_IY_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.C;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion
    #region 0x72
    private static int LD_IY_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.D;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion
    #region 0x73
    private static int LD_IY_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.E;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion
    #region 0x74
    private static int LD_IY_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.H;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion
    #region 0x75
    private static int LD_IY_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.L;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion
    #region 0x77
    /// <summary>
    /// Same sequence as LD (IY+d),B, but the stored value is A.
    /// </summary>
    private static int LD_IY_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        emulator.data = emulator.A;
        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x7C
    private static int LD_A_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.IYH;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x7D
    private static int LD_A_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A = emulator.IYL;
        return emulator.CompleteInstruction(false, 0);
    }
    #endregion

    #region 0x7E
    /// <summary>
    /// Same two-read sequence as LD B,(IY+d), with the result going to A.
    /// </summary>
    private static int LD_A_IY_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;

        return emulator.CompleteInstruction(false, 11);
    }
    #endregion

    #region 0x84
    /// <summary>
    /// 8-bit add of IYH into A that rebuilds every flag, with N cleared.
    /// </summary>
    private static int ADD_A_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        byte aOld = emulator.A;
        var IYH = emulator.IYH;
        // The int sum keeps a ninth bit, and bit 8 becomes the carry.
        int result = aOld + IYH;

        emulator.A = (byte)result;

        // The mask 0xA8 copies S and bits 5 and 3 from the result.
        int flags = result & 0xA8;
        flags |= result >> 8 & 0x01;
        // Overflow is set when the result's sign differs from both operands' signs. For example,
        // 0x7F + 0x01 = 0x80 gives (0xFF & 0x81 & 0x80) >> 5 = 0x04.
        flags |= ((result ^ aOld) & (result ^ IYH) & 0x80) >> 5;
        // Bit 4 of the XOR of both operands and the result is the carry out of the low nibble.
        flags |= (aOld ^ IYH ^ result) & 0x10;
        // Z is tested on the truncated A. For example, 0xFF + 0x01 = 0x100 leaves A at 0, and with
        // H also set F becomes 0x51.
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    #endregion

    #region 0x85
    private static int ADD_A_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        byte aOld = emulator.A;
        var IYL = emulator.IYL;
        int result = aOld + IYL;

        emulator.A = (byte)result;

        int flags = result & 0xA8;
        flags |= result >> 8 & 0x01;
        flags |= ((result ^ aOld) & (result ^ IYL) & 0x80) >> 5;
        flags |= (aOld ^ IYL ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    #endregion

    #region 0x86
    /// <summary>
    /// Adds the byte read from IY + d into A. Here n is that memory byte, not an immediate.
    /// </summary>
    private static int ADD_A_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        byte aOld = emulator.A;
        // Masking with 0xFF keeps the operand within one byte before it is added.
        var n = emulator.data & 0xFF;
        int result = aOld + n;

        emulator.A = (byte)result;

        // The flags are built exactly as in ADD A,IYH, using the memory byte as the second
        // operand.
        int flags = result & 0xA8;
        flags |= result >> 8 & 0x01;
        flags |= ((result ^ aOld) & (result ^ n) & 0x80) >> 5;
        flags |= (aOld ^ n ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 11);
    }
    #endregion

    #region 0x8C
    /// <summary>
    /// Like ADD A,IYH, but it also adds in the old carry.
    /// </summary>
    private static int ADC_A_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        byte aOld = emulator.A;
        var IYH = emulator.IYH;
        // The carry-in is read from bit 0 of F before F is rebuilt. Example: A = 0x7F, IYH = 0x00
        // and carry 1 give 0x80, which sets S, H and P/V.
        var carry = emulator.F & 0x01;

        int result = aOld + IYH + carry;

        emulator.A = (byte)result;

        int flags = result & 0xA8;
        // A 0xFF operand plus a carry-in of 1 pushes the sum to at least 0x100, so C is set even
        // when the other operand is 0.
        flags |= result >> 8 & 0x01;
        flags |= ((result ^ aOld) & (result ^ IYH) & 0x80) >> 5;
        flags |= (aOld ^ IYH ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    #endregion

    #region 0x8D
    /// <summary>
    /// Like ADC A,IYH, with IYL as the operand.
    /// </summary>
    private static int ADC_A_IYL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        byte aOld = emulator.A;
        var IYL = emulator.IYL;
        var carry = emulator.F & 0x01;

        int result = aOld + IYL + carry;

        emulator.A = (byte)result;

        int flags = result & 0xA8;
        flags |= result >> 8 & 0x01;
        flags |= ((result ^ aOld) & (result ^ IYL) & 0x80) >> 5;
        flags |= (aOld ^ IYL ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    #endregion

    #region 0x8E
    /// <summary>
    /// Adds the byte at IY + d and the old carry into A, using the same flag rules as ADC A,IYH.
    /// </summary>
    private static int ADC_A_IY_plus_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.address = emulator.PC;
        emulator.PC++;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
        emulator.WZ = (ushort)(emulator.IY + (sbyte)emulator.data);
        emulator.address = emulator.WZ;
        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        byte aOld = emulator.A;
        var n = emulator.data & 0xFF;

        // The carry is captured after the bus reads and before F is replaced below.
        var carry = emulator.F & 0x01;

        int result = aOld + n + carry;

        emulator.A = (byte)result;

        int flags = result & 0xA8;
        flags |= result >> 8 & 0x01;
        flags |= ((result ^ aOld) & (result ^ n) & 0x80) >> 5;
        flags |= (aOld ^ n ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 11);
    }
    #endregion

    #region 0x94
    /// <summary>
    /// Subtracts IYH from A. The int difference can be negative, and the flags come from its
    /// two's-complement bits.
    /// </summary>
    private static int SUB_IYH<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
        where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;

        byte aOld = emulator.A;
        var IYH = emulator.IYH;
        int result = aOld - IYH;

        emulator.A = (byte)result;

        // N (0x02) is always set for a subtraction.
        int flags = 0x02;
        flags |= result & 0xA8;
        // A negative difference has bit 8 set, so the borrow comes out as carry. Example: 0x00 -
        // 0x01 = -1 gives F = 0x02 | 0xA8 | 0x01 | 0x10 = 0xBB.
        flags |= result >> 8 & 0x01;
        // Overflow in subtraction needs operands of different sign and a result whose sign differs
        // from A. For example, 0x80 - 0x01 = 0x7F gives (0x81 & 0xFF & 0x80) >> 5 = 0x04.
        flags |= ((aOld ^ IYH) & (result ^ aOld) & 0x80) >> 5;
        flags |= (aOld ^ IYH ^ result) & 0x10;
        flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;

        emulator.F = (byte)flags;

        return emulator.CompleteInstruction(true, 0);
    }
    #endregion
}
