/*
 * Emulates a Z80 one instruction at a time, keeping every register, the shadow set, the interrupt
 * flip-flops and the bus latches in one explicitly laid-out object. ExecuteInstruction either
 * resumes a pending sequence step or starts at step 0, and ExecuteDecodedInstruction runs that
 * step against the current opcode step table. The prefix handlers swap that table and start again
 * at step 0. Each opcode handler drives the bus by setting address and data and calling the
 * handler's OnActionRequired, then reads any result back from data. Handlers finish through
 * CompleteInstruction, which updates Q, gives pending interrupts a chance and returns the T-state
 * count the handler passed in.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// Instruction-level emulator for the Z80 CPU.
/// </summary>
[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "An instruction emulator has its own naming conventions.")]
// We have to opt out of all of the following because the fields are different sizes (through explicit layout) and not ordered in increasing size.
[SuppressMessage("Layout", "MA0213:Field ordering is not valid", Justification = "Explicit layout.")]
[SuppressMessage("Layout", "MA0018:Fields should be declared in size order", Justification = "Explicit layout, in private scope.")]
[StructLayout(LayoutKind.Explicit)]
public sealed partial class Z80InstructionEmulator
{
    /// <summary>
    /// Each 16-bit register pair shares its bytes with two 8-bit fields at the same offset, so a
    /// write to either view shows in the other with no copying; on a little-endian host the lower
    /// offset is the low byte.
    /// </summary>
    [FieldOffset(0)] internal ushort AF;

    /// <summary>
    /// F sits at offset 0 and A at offset 1, so with AF = 0x1234 on a little-endian host F reads
    /// 0x34 and A reads 0x12.
    /// </summary>
    [FieldOffset(0)] internal byte F;
    [FieldOffset(1)] internal byte A;

    [FieldOffset(2)] internal ushort BC;

    [FieldOffset(2)] internal byte C;
    [FieldOffset(3)] internal byte B;

    [FieldOffset(4)] internal ushort DE;

    [FieldOffset(4)] internal byte E;
    [FieldOffset(5)] internal byte D;

    [FieldOffset(6)] internal ushort HL;

    [FieldOffset(6)] internal byte L;
    [FieldOffset(7)] internal byte H;

    /// <summary>
    /// R is the low byte of IR, which lets the refresh steps below put IR straight onto the address
    /// while only the low seven bits of R count up.
    /// </summary>
    [FieldOffset(8)] internal ushort IR;

    [FieldOffset(8)] internal byte R;
    [FieldOffset(9)] internal byte I;

    [FieldOffset(10)] internal ushort IX;

    [FieldOffset(10)] internal byte IXL;
    [FieldOffset(11)] internal byte IXH;

    [FieldOffset(12)] internal ushort IY;

    [FieldOffset(12)] internal byte IYL;
    [FieldOffset(13)] internal byte IYH;

    [FieldOffset(14)] internal ushort PC;

    [FieldOffset(14)] internal byte PCL;
    [FieldOffset(15)] internal byte PCH;

    [FieldOffset(16)] internal ushort SP;

    [FieldOffset(16)] internal byte SPL;
    [FieldOffset(17)] internal byte SPH;

    /// <summary>
    /// WZ is written by the handlers below as a side result, for example the address after a 16-bit
    /// store or the target of a relative jump.
    /// </summary>
    [FieldOffset(18)] internal ushort WZ;

    [FieldOffset(18)] internal byte Z;
    [FieldOffset(19)] internal byte W;

    /// <summary>
    /// The shadow pairs are plain storage; EX_AF_AF_shadow is the only code shown that moves data
    /// between them and the main pairs.
    /// </summary>
    [FieldOffset(20)] internal ushort Shadow_AF;

    [FieldOffset(20)] internal byte Shadow_AFL;
    [FieldOffset(21)] internal byte Shadow_AFH;

    [FieldOffset(22)] internal ushort Shadow_BC;

    [FieldOffset(22)] internal byte Shadow_BCL;
    [FieldOffset(23)] internal byte Shadow_BCH;

    [FieldOffset(24)] internal ushort Shadow_DE;

    [FieldOffset(24)] internal byte Shadow_DEL;
    [FieldOffset(25)] internal byte Shadow_DEH;

    [FieldOffset(26)] internal ushort Shadow_HL;

    [FieldOffset(26)] internal byte Shadow_HLL;
    [FieldOffset(27)] internal byte Shadow_HLH;

    /// <summary>
    /// Q holds F after an instruction that set flags and 0 after one that did not;
    /// CompleteInstruction is the only place shown that writes it.
    /// </summary>
    [FieldOffset(28)] internal byte Q;

    /// <summary>
    /// Marks that no sequence step is pending, so ExecuteInstruction starts a fresh opcode at step
    /// 0.
    /// </summary>
    internal const ushort NoNextSequenceStep = 0xFFFF;

    /// <summary>
    /// The bus address presented to the handler on each OnActionRequired call; it is readable
    /// through Address but only the emulator sets it.
    /// </summary>
    [FieldOffset(29)] private ushort address;

    /// <summary>
    /// Holds a bus byte across a later bus call that would overwrite data, as Interrupt_Mode_2 does
    /// with the vector byte and the table's low byte.
    /// </summary>
    [FieldOffset(31)] private byte latch;

    [FieldOffset(32)] internal byte im;

    [FieldOffset(33)] internal bool iff1;

    [FieldOffset(34)] internal bool iff2;

    [FieldOffset(35)] internal bool halted;

    [FieldOffset(36)] internal bool interrupt;

    /// <summary>
    /// The bus data byte: handlers load it before a write and read it right after a read, so a
    /// read's result has to be placed here during the call, for example through the Data setter.
    /// </summary>
    [FieldOffset(37)] private byte data;

    /// <summary>
    /// A step index that the next ExecuteInstruction call runs instead of fetching a new opcode;
    /// Halt_cycle sets it to 5 when no interrupt is taken.
    /// </summary>
    [FieldOffset(38)] internal ushort nextSequenceStep;
    
    /// <summary>
    /// These wrapper objects are given this emulator in the constructor; as references they sit at
    /// offsets that overlap no byte field.
    /// </summary>
    [FieldOffset(40)] private readonly Z80InstructionRegisters registers;
    [FieldOffset(48)] private readonly Z80InstructionFlags flags;
    [FieldOffset(56)] private readonly Z80InstructionInterrupts interrupts;

    /// <summary>
    /// The decode table currently in use; it starts as the unprefixed table and the prefix handlers
    /// replace it.
    /// </summary>
    [FieldOffset(64)] private ushort[] opcodeStepTable;

    /// <summary>
    /// Step 0 is where every fresh instruction starts, with or without a prefix.
    /// </summary>
    private const ushort OpcodeReadStep0 = 0;

    /// <summary>
    /// The size of the serialized state in bytes.
    /// </summary>
    public const int SerializedSize = 41;

    /// <summary>
    /// One table per opcode space, covering the unprefixed codes, the CB, DD, ED and FD prefixes
    /// and the DD CB and FD CB forms, plus one for interrupt-mode sequences.
    /// </summary>
    private static readonly ushort[] OpcodeStepTableNoPrefix;
    private static readonly ushort[] OpcodeStepTablePrefixCB;
    private static readonly ushort[] OpcodeStepTablePrefixDD;
    private static readonly ushort[] OpcodeStepTablePrefixED;
    private static readonly ushort[] OpcodeStepTablePrefixFD;
    private static readonly ushort[] OpcodeStepTableDDCB;
    private static readonly ushort[] OpcodeStepTableFDCB;
    private static readonly ushort[] InterruptModeStepTable;

    /// <summary>
    /// Starts with no pending step and the unprefixed table, so the first ExecuteInstruction call
    /// fetches a fresh opcode.
    /// </summary>
    public Z80InstructionEmulator()
    {
        opcodeStepTable = OpcodeStepTableNoPrefix;
        nextSequenceStep = NoNextSequenceStep;

        registers = new Z80InstructionRegisters(this);
        flags = new Z80InstructionFlags(this);
        interrupts = new Z80InstructionInterrupts(this);
    }

    /// <summary>
    /// Exposes the last address driven onto the bus so a bus handler can inspect it.
    /// </summary>
    public ushort Address
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => address;
    }

    /// <summary>
    /// Read and write access to the data latch; a bus handler uses the setter to supply the byte
    /// for a read.
    /// </summary>
    public byte Data
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => data;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => data = value;
    }

    public Z80InstructionRegisters Registers
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => registers;
    }
    
    public Z80InstructionFlags Flags
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => flags;
    }
    
    public Z80InstructionInterrupts Interrupts
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => interrupts;
    }

    /// <summary>
    /// Execute the CPU until the next instruction boundary.
    ///
    /// If the CPU is halted, it will consume a single NOP.
    /// </summary>
    /// <typeparam name="THandler">The type of the bus handler.</typeparam>
    /// <param name="handler">The bus handler.</param>
    /// <returns>The number of T-States that were executed.</returns>
    /// <remarks>Uses runtime specialization to give us a hybrid monomorphic / polymorphic implementation.</remarks>
    public int ExecuteInstruction<THandler>(ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // The handler is passed by ref so a struct handler keeps its state changes across bus
        // calls within one instruction.
        var step = nextSequenceStep;
        if (step != NoNextSequenceStep)
        {
            // Cleared before dispatch so that a step that sets a new pending step, as Halt_cycle
            // does, is not wiped out when it returns.
            nextSequenceStep = NoNextSequenceStep;
            return ExecuteDecodedInstruction(step, ref handler);
        }

        // With nothing pending, decoding starts at step 0 of whichever table opcodeStepTable
        // currently holds.
        return ExecuteDecodedInstruction(OpcodeReadStep0, ref handler);
    }

    /// <summary>
    /// Common ending for opcode handlers: sets Q, runs HandleInterrupts and returns tStates
    /// unchanged. Its boolean result is ignored here, unlike in Halt_cycle.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int CompleteInstruction(bool instructionUpdatesFlags = false, int tStates = 0)
    {
        var emulator = this;

        if (instructionUpdatesFlags)
        {
            emulator.Q = emulator.F;
        }
        else
        {
            emulator.Q = 0;
        }

        // Runs after the register and flag updates, so any interrupt handling sees the finished
        // instruction's state.
        HandleInterrupts(emulator);

        return tStates;
    }

    /// <summary>
    /// Any opcode routed here throws NotSupportedException, which unwinds out of ExecuteInstruction
    /// with the emulator's state left as it was at the throw.
    /// </summary>
    private static int Error<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        throw new NotSupportedException("Opcode not supported");
    }

    /// <summary>
    /// Swaps in the CB table and restarts at step 0 within the same call, so the prefix and the
    /// opcode after it are handled in one ExecuteInstruction call.
    /// </summary>
    private static int Prefix_CB<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTablePrefixCB;
        return emulator.ExecuteDecodedInstruction(OpcodeReadStep0, ref handler);
    }

    /// <summary>
    /// Same as Prefix_CB but selects the DD table.
    /// </summary>
    private static int Prefix_DD<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTablePrefixDD;
        return emulator.ExecuteDecodedInstruction(OpcodeReadStep0, ref handler);
    }

    /// <summary>
    /// Same as Prefix_CB but selects the ED table.
    /// </summary>
    private static int Prefix_ED<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTablePrefixED;
        return emulator.ExecuteDecodedInstruction(OpcodeReadStep0, ref handler);
    }

    /// <summary>
    /// Same as Prefix_CB but selects the FD table.
    /// </summary>
    private static int Prefix_FD<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        emulator.opcodeStepTable = OpcodeStepTablePrefixFD;
        return emulator.ExecuteDecodedInstruction(OpcodeReadStep0, ref handler);
    }

    /// <summary>
    /// One halted cycle: an opcode read at PC that leaves PC unchanged and ignores the byte, a
    /// refresh, then an interrupt check. Because PC never advances, each call repeats the read at
    /// the same address.
    /// </summary>
    private static int Halt_cycle<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Perform the 4-cycle NOP.
        
        emulator.address = emulator.PC;
        // The byte the handler returns is not used; only the bus activity matters here.
        handler.OnActionRequired(ActionRequired.OpcodeRead, emulator.address, emulator.data);
        // IR goes onto the address during refresh, matching the Z80 refresh cycle that follows an
        // opcode fetch.
        emulator.address = emulator.IR;
        // Only the low seven bits of R count up and bit 7 is kept: R = 0x7F becomes 0x00, and R =
        // 0xFF becomes 0x80.
        emulator.R = (byte)(emulator.R & 0x80 | (emulator.R + 1) & 0x7F);

        // When HandleInterrupts reports true, no pending step is set, so the next call starts from
        // whatever that handling arranged.
        if (HandleInterrupts(emulator))
        {
            return 4;
        }

        // If there is no interrupt, complete the cycle and stop.
        emulator.nextSequenceStep = 5;
        return 4;
    }

    /// <summary>
    /// Mode 1 acknowledge: clears both flip-flops, does a refresh, pushes PC and jumps to 0x0038,
    /// returning 13.
    /// </summary>
    private static int Interrupt_Mode_1<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 5 of interrupt acknowledge cycle.
        emulator.iff1 = false;
        emulator.iff2 = false;
        emulator.address = emulator.PC;

        // The acknowledge is signalled as an IO read at PC; the byte returned is not used in mode
        // 1.
        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);

        emulator.address = emulator.IR;
        emulator.R = (byte)(emulator.R & 0x80 | (emulator.R + 1) & 0x7F);

        // The push goes high byte first at SP - 1, then low byte at SP - 2; with SP = 0x0000 the
        // ushort cast wraps the writes to 0xFFFF and 0xFFFE.
        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;

        // PC is replaced before the second write, which is harmless because data already holds the
        // old PCL.
        emulator.PC = 0x0038;
        emulator.WZ = 0x0038;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // SP is stored only after both writes, so the bus handler sees the old SP during the push.
        emulator.SP = sp;
        return 13;
    }

    private static int Interrupt_Mode_2<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 5 of interrupt acknowledge cycle.
        emulator.iff1 = false;
        emulator.iff2 = false;
        emulator.address = emulator.PC;

        handler.OnActionRequired(ActionRequired.IORead, emulator.address, emulator.data);

        // The acknowledge byte is kept in latch because data is reused for the pushes that follow.
        emulator.latch = emulator.data;
        emulator.address = emulator.IR;
        emulator.R = (byte)(emulator.R & 0x80 | (emulator.R + 1) & 0x7F);

        var sp = (ushort)(emulator.SP - 1);
        emulator.address = sp;
        emulator.data = emulator.PCH;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        sp--;
        emulator.address = sp;
        emulator.data = emulator.PCL;
        
        var lsb = emulator.latch;
        var msb = emulator.I;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // Table address is I:latch; with I = 0x80 and an acknowledge byte of 0x10 the reads hit
        // 0x8010 and then 0x8011.
        emulator.address = (ushort)((msb << 8) | lsb);
        // The ushort cast wraps the second table read from 0xFFFF to 0x0000.
        var addressPlus1 = (ushort)(((msb << 8) | lsb) + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // Latch takes the table's low byte so it survives the next read, which overwrites data.
        emulator.latch = emulator.data;
        emulator.address = addressPlus1;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        lsb = (byte)addressPlus1;
        msb = emulator.data;

        lsb = emulator.latch;

        // With table bytes 0x34 then 0x12, PC becomes 0x1234.
        emulator.PC = (ushort)((msb << 8) | lsb);

        emulator.SP = sp;
        // WZ ends up equal to the new PC.
        emulator.W = msb;
        emulator.Z = lsb;
        return 19;
    }

    /// <summary>
    /// Does nothing besides completing; Q is cleared because no flags change.
    /// </summary>
    private static int NOP<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Loads BC from the little-endian immediate after the opcode: bytes 0x34 then 0x12 give BC =
    /// 0x1234, and PC ends two bytes further on.
    /// </summary>
    private static int LD_BC_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.PC;
        var PCPlus1 = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var lsb = emulator.data;
        emulator.address = PCPlus1;
        PCPlus1++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var msb = emulator.data;

        // PC is written only after both reads, so each read uses the local copy and PC advances by
        // exactly two.
        emulator.PC = PCPlus1;
        emulator.BC = (ushort)((msb << 8) | lsb);
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Stores A at the address in BC, then sets W to A and Z to the low byte of BC plus one.
    /// </summary>
    private static int LD_BC_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.BC;
        emulator.data = emulator.A;

        var bcLSBPlus1 = (byte)(emulator.C + 1);
        var A = emulator.A;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.W = A;
        // Only C is incremented, with no carry into W: BC = 0x12FF with A = 0x55 gives WZ =
        // 0x5500.
        emulator.Z = bcLSBPlus1;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// A 16-bit count that wraps from 0xFFFF to 0x0000 and touches no flags.
    /// </summary>
    private static int INC_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.BC++;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Increments B and rebuilds F from the result. N is cleared because it is never set here, and
    /// carry is kept from the old F.
    /// </summary>
    private static int INC_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.B++;

        // X, Y and S are copied straight from the matching bits of the new B.
        var result = emulator.B & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        // Overflow only when 0x7F became 0x80, which is the one signed overflow of an increment.
        result |= Unsafe.BitCast<bool, byte>(emulator.B == 0x80u) << Z80FlagsOffsets.CPU_V;
        // Half carry when the low nibble wrapped to zero: 0x0F to 0x10 sets H, and 0xFF to 0x00
        // sets both H and Z.
        result |= Unsafe.BitCast<bool, byte>((emulator.B & 0xfu) == 0) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Decrements B and rebuilds F with N always set and carry kept from the old F.
    /// </summary>
    private static int DEC_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.B--;

        var result = Z80Flags.CPU_N;
        result |= emulator.B & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        // Overflow only when 0x80 became 0x7F.
        result |= Unsafe.BitCast<bool, byte>(emulator.B == 0x7fu) << Z80FlagsOffsets.CPU_V;
        // Half borrow when the low nibble wrapped to 0xF: 0x10 to 0x0F sets H.
        result |= Unsafe.BitCast<bool, byte>((emulator.B & 0xfu) == 0xfu) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Reads the byte after the opcode into B; PC is advanced before the read, so only the local
    /// address keeps the old value.
    /// </summary>
    private static int LD_B_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        emulator.address = emulator.PC;
        emulator.PC++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.B = emulator.data;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Rotates A left with bit 7 going to both bit 0 and carry: A = 0x81 becomes 0x03 with carry
    /// set. S, Z and P are kept; H and N are cleared.
    /// </summary>
    private static int RLCA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        var A = emulator.A;

        emulator.A = (byte)((emulator.A << 1) | (emulator.A >> 7));

        var result = emulator.A & (Z80Flags.CPU_X | Z80Flags.CPU_Y);
        result |= emulator.F & (Z80Flags.CPU_S | Z80Flags.CPU_Z | Z80Flags.CPU_P);
        // The saved old A supplies the carry, since A has already been overwritten.
        result |= A >> 7 & Z80Flags.CPU_C;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Swaps AF with its shadow as whole 16-bit values, flags included; it does not set flags
    /// itself, so Q is cleared.
    /// </summary>
    private static int EX_AF_AF_shadow<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        var AF = emulator.Shadow_AF;

        emulator.Shadow_AF = emulator.AF;
        emulator.AF = AF;
        return emulator.CompleteInstruction(false, 0);
    }

    /// <summary>
    /// Adds BC to HL with S, Z and P kept from F, N cleared, carry from bit 16 and half carry from
    /// bit 12. X and Y come from the high byte of the result.
    /// </summary>
    private static int ADD_HL_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        var HL = (int)emulator.HL;
        var BC = (int)emulator.BC;
        
        // Working in int keeps the carry out of bit 15: 0xFFFF + 0x0001 gives 0x10000, so HL
        // becomes 0 and carry is set.
        var result = HL + BC;
        var highResult = result >> 8;

        emulator.HL = (ushort)result;
        // WZ is the old HL plus one, taken before the sum was written.
        emulator.WZ = (ushort)(HL + 1);

        var f = highResult & (Z80Flags.CPU_X | Z80Flags.CPU_Y);
        f |= emulator.F & (Z80Flags.CPU_S | Z80Flags.CPU_Z | Z80Flags.CPU_P);
        f |= (result >> 16) & Z80Flags.CPU_C;
        // Bit 12 of HL ^ BC ^ result is the carry into bit 12; shifting by 8 moves it to bit 4.
        // With 0x0FFF + 0x0001 the XOR is 0x1FFE, so H is set.
        f |= ((HL ^ result ^ BC) & 0x1000) >> 8;

        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Loads A from the address in BC, then sets WZ to BC + 1 as a full 16-bit sum.
    /// </summary>
    private static int LD_A_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.BC;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;
        emulator.WZ = (ushort)(emulator.BC + 1);
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Wraps from 0x0000 to 0xFFFF and leaves flags alone.
    /// </summary>
    private static int DEC_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.BC--;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Same flag rules as INC_B, applied to C.
    /// </summary>
    private static int INC_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.C++;

        var result = emulator.C & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        result |= Unsafe.BitCast<bool, byte>(emulator.C == 0x80u) << Z80FlagsOffsets.CPU_V;
        result |= Unsafe.BitCast<bool, byte>((emulator.C & 0xfu) == 0) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same flag rules as DEC_B, applied to C.
    /// </summary>
    private static int DEC_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.C--;

        var result = Z80Flags.CPU_N;
        result |= emulator.C & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        result |= Unsafe.BitCast<bool, byte>(emulator.C == 0x7fu) << Z80FlagsOffsets.CPU_V;
        result |= Unsafe.BitCast<bool, byte>((emulator.C & 0xfu) == 0xfu) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Reads the immediate byte into C and steps PC past it.
    /// </summary>
    private static int LD_C_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        emulator.address = emulator.PC;
        emulator.PC++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.C = emulator.data;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Rotates A right with bit 0 going to both bit 7 and carry: A = 0x01 becomes 0x80 with carry
    /// set.
    /// </summary>
    private static int RRCA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        var A = emulator.A;

        // The left shift is done in int and cut back to a byte, so only old bit 0 lands in bit 7.
        emulator.A = (byte)((emulator.A >> 1) | (emulator.A << 7));

        var result = A & Z80Flags.CPU_C;
        result |= emulator.A & (Z80Flags.CPU_X | Z80Flags.CPU_Y);
        result |= emulator.F & (Z80Flags.CPU_S | Z80Flags.CPU_Z | Z80Flags.CPU_P);

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Reads the displacement, decrements B and jumps relative to the byte after the displacement
    /// unless B reached zero. Returns 4 if not taken and 9 if taken.
    /// </summary>
    private static int DJNZ_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        emulator.address = emulator.PC;

        var PCPlus1 = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.B--;

        // The displacement byte has already been read, so a loop exit still costs that bus read;
        // PC just skips over it.
        if (emulator.B == 0)
        {
            emulator.PC = PCPlus1;
            return emulator.CompleteInstruction(false, 4);
        }

        // The byte is signed: with the displacement at 0x1001 holding 0xFE, the target is 0x1002 -
        // 2 = 0x1000.
        PCPlus1 = (ushort)(PCPlus1 + (sbyte)emulator.data);

        emulator.WZ = PCPlus1;
        emulator.PC = PCPlus1;
        return emulator.CompleteInstruction(false, 9);
    }

    /// <summary>
    /// Same pattern as LD_BC_nn, loading DE.
    /// </summary>
    private static int LD_DE_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.PC;
        var PCPlus1 = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var lsb = emulator.data;
        emulator.address = PCPlus1;
        PCPlus1++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var msb = emulator.data;

        emulator.PC = PCPlus1;
        emulator.DE = (ushort)((msb << 8) | lsb);
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Stores A at the address in DE and sets WZ to A:(E + 1), with no carry into W.
    /// </summary>
    private static int LD_DE_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.DE;
        emulator.data = emulator.A;

        var DELSBPlus1 = (byte)(emulator.E + 1);
        var A = emulator.A;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.W = A;
        emulator.Z = DELSBPlus1;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Wraps at 16 bits and leaves flags alone.
    /// </summary>
    private static int INC_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.DE++;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Same flag rules as INC_B, applied to D.
    /// </summary>
    private static int INC_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.D++;

        var result = emulator.D & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        result |= Unsafe.BitCast<bool, byte>(emulator.D == 0x80u) << Z80FlagsOffsets.CPU_V;
        result |= Unsafe.BitCast<bool, byte>((emulator.D & 0xfu) == 0) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same flag rules as DEC_B, applied to D.
    /// </summary>
    private static int DEC_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.D--;

        var result = Z80Flags.CPU_N;
        result |= emulator.D & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        result |= Unsafe.BitCast<bool, byte>(emulator.D == 0x7fu) << Z80FlagsOffsets.CPU_V;
        result |= Unsafe.BitCast<bool, byte>((emulator.D & 0xfu) == 0xfu) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    private static int LD_D_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        emulator.address = emulator.PC;
        emulator.PC++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.D = emulator.data;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Rotates A left through carry: old carry goes into bit 0 and old bit 7 becomes the new carry,
    /// so A = 0x80 with carry clear gives 0x00 with carry set.
    /// </summary>
    private static int RLA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        var A = emulator.A;

        // The low bit of F is ORed into bit 0, which relies on the carry flag being bit 0 of F.
        emulator.A = (byte)((emulator.A << 1) | (emulator.F & Z80Flags.CPU_C));

        var result = emulator.A & (Z80Flags.CPU_X | Z80Flags.CPU_Y);
        result |= emulator.F & (Z80Flags.CPU_S | Z80Flags.CPU_Z | Z80Flags.CPU_P);
        result |= A >> 7 & Z80Flags.CPU_C;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// An unconditional relative jump; the target is computed from the address after the
    /// displacement and stored in both WZ and PC.
    /// </summary>
    private static int JR_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        emulator.address = emulator.PC;

        var PCPlus1 = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // A displacement of 0xFE jumps back to the JR opcode itself, since the target is two bytes
        // before the address after the displacement.
        PCPlus1 = (ushort)(PCPlus1 + (sbyte)emulator.data);

        emulator.WZ = PCPlus1;
        emulator.PC = PCPlus1;
        return emulator.CompleteInstruction(false, 8);
    }

    /// <summary>
    /// Same arithmetic and flag rules as ADD_HL_BC, with DE as the addend.
    /// </summary>
    private static int ADD_HL_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        var HL = (int)emulator.HL;
        var DE = (int)emulator.DE;
        
        var result = HL + DE;
        var highResult = result >> 8;

        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(HL + 1);

        var f = highResult & (Z80Flags.CPU_X | Z80Flags.CPU_Y);
        f |= emulator.F & (Z80Flags.CPU_S | Z80Flags.CPU_Z | Z80Flags.CPU_P);
        f |= (result >> 16) & Z80Flags.CPU_C;
        f |= ((HL ^ result ^ DE) & 0x1000) >> 8;

        emulator.F = (byte)f;
        return emulator.CompleteInstruction(true, 7);
    }

    /// <summary>
    /// Loads A from the address in DE and sets WZ to DE + 1.
    /// </summary>
    private static int LD_A_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.DE;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.A = emulator.data;
        emulator.WZ = (ushort)(emulator.DE + 1);
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Wraps at 16 bits and leaves flags alone.
    /// </summary>
    private static int DEC_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.DE--;
        return emulator.CompleteInstruction(false, 2);
    }

    /// <summary>
    /// Same flag rules as INC_B, applied to E.
    /// </summary>
    private static int INC_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.E++;

        var result = emulator.E & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        result |= Unsafe.BitCast<bool, byte>(emulator.E == 0x80u) << Z80FlagsOffsets.CPU_V;
        result |= Unsafe.BitCast<bool, byte>((emulator.E & 0xfu) == 0) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Same flag rules as DEC_B, applied to E.
    /// </summary>
    private static int DEC_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.
        
        emulator.E--;

        var result = Z80Flags.CPU_N;
        result |= emulator.E & (Z80Flags.CPU_X | Z80Flags.CPU_Y | Z80Flags.CPU_S);
        result |= emulator.F & Z80Flags.CPU_C;
        result |= Unsafe.BitCast<bool, byte>(emulator.E == 0x7fu) << Z80FlagsOffsets.CPU_V;
        result |= Unsafe.BitCast<bool, byte>((emulator.E & 0xfu) == 0xfu) << Z80FlagsOffsets.CPU_H;
        result |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << Z80FlagsOffsets.CPU_Z;

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// Reads the immediate byte into E and steps PC past it.
    /// </summary>
    private static int LD_E_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        emulator.address = emulator.PC;
        emulator.PC++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        emulator.E = emulator.data;
        return emulator.CompleteInstruction(false, 3);
    }

    /// <summary>
    /// Rotates A right through carry: old carry goes into bit 7 and old bit 0 becomes the new
    /// carry, so A = 0x01 with carry set gives 0x80 with carry set.
    /// </summary>
    private static int RRA<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        var A = emulator.A;

        // Shifting the carry bit left by 7 puts it in bit 7, again relying on carry being bit 0 of
        // F.
        emulator.A = (byte)((emulator.A >> 1) | ((emulator.F & Z80Flags.CPU_C) << 7));

        var result = A & Z80Flags.CPU_C;
        result |= emulator.A & (Z80Flags.CPU_X | Z80Flags.CPU_Y);
        result |= emulator.F & (Z80Flags.CPU_S | Z80Flags.CPU_Z | Z80Flags.CPU_P);

        emulator.F = (byte)result;
        return emulator.CompleteInstruction(true, 0);
    }

    /// <summary>
    /// A relative jump taken only while Z is clear; the displacement is always read first. Returns
    /// 3 if not taken and 8 if taken, and WZ changes only on the taken path.
    /// </summary>
    private static int JR_NZ_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1

        emulator.address = emulator.PC;

        var PCPlus1 = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        // With Z set, PC just skips the displacement byte.
        if ((emulator.F & Z80Flags.CPU_Z) == Z80Flags.CPU_Z)
        {
            emulator.PC = PCPlus1;
            return emulator.CompleteInstruction(false, 3);
        }

        PCPlus1 = (ushort)(PCPlus1 + (sbyte)emulator.data);

        emulator.WZ = PCPlus1;
        emulator.PC = PCPlus1;
        return emulator.CompleteInstruction(false, 8);
    }

    /// <summary>
    /// Same pattern as LD_BC_nn, loading HL.
    /// </summary>
    private static int LD_HL_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.PC;
        var PCPlus1 = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var lsb = emulator.data;
        emulator.address = PCPlus1;
        PCPlus1++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var msb = emulator.data;

        emulator.PC = PCPlus1;
        emulator.HL = (ushort)((msb << 8) | lsb);
        return emulator.CompleteInstruction(false, 6);
    }

    /// <summary>
    /// Reads a 16-bit address from the instruction, stores L there and H at the next address, then
    /// sets PC past the operand and WZ to the address plus one.
    /// </summary>
    private static int LD_nn_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.address = emulator.PC;
        var PCPlus1 = (ushort)(emulator.PC + 1);

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var lsb = emulator.data;
        emulator.address = PCPlus1;
        PCPlus1++;

        handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

        var msb = emulator.data;
        // The operand bytes 0x00 then 0xC0 give the target 0xC000, so L goes to 0xC000 and H to
        // 0xC001.
        emulator.address = (ushort)((msb << 8) | lsb);
        emulator.data = emulator.L;

        // The cast wraps the second write from 0xFFFF to 0x0000.
        var addressPlus1 = (ushort)(((msb << 8) | lsb) + 1);

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        emulator.address = addressPlus1;
        emulator.data = emulator.H;

        handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

        // PC and WZ are written only after both stores, so the bus handler sees the old values
        // during the writes.
        emulator.PC = PCPlus1;
        emulator.WZ = addressPlus1;
        return emulator.CompleteInstruction(false, 12);
    }

    /// <summary>
    /// A 16-bit count that wraps at 0xFFFF and touches no flags.
    /// </summary>
    private static int INC_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
    {
        // Stage 1.

        emulator.HL++;
        return emulator.CompleteInstruction(false, 2);
    }
}
