/*
 * Implements part of a Z80 emulator that advances one small step at a time: deferred "overlap"
 * actions, reset, save and restore of state, and the numbered step handlers that each fill one
 * phase of a bus cycle. A step handler puts a value in address, and in data for writes, then
 * returns; the next handler reads what the bus left in data. Step0 and Step1 fetch an opcode and
 * Step2 decodes it through the active opcodeStepTable into the Steps array. When the decoded step
 * carries an overlap, Step2 saves it in overlapPipeline, and the next fetch step runs it through
 * ExecuteOverlap. Serialize and Restore write and read the same layout: a table id, a two-byte
 * pipeline value, then the 40 raw bytes that start at F.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    private static void Overlap518(Z80StepEmulator emulator)
    {
        // Restores the unprefixed table first, so the next opcode is decoded without a prefix.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= emulator.IYH;
        // 16 is bit 4 (H), which AND always sets; S, Y and X come straight from the result.
        // Example: A=0x0F and IYH=0xF0 give A=0, so Z=0x40, P/V=0x04 (zero set bits is even
        // parity), H=0x10, and F=0x54.
        int result = 16;
        result |= emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        // PopCount's low bit is 1 for odd parity; inverting it sets P/V (bit 2) for an even number
        // of set bits.
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
        // Q holds the flags this instruction wrote; handlers that leave the flags alone set it to
        // zero.
        emulator.Q = emulator.F;
    }

    private static void Overlap519(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Same as Overlap518, but the operand is IYL.
        emulator.A &= emulator.IYL;
        int result = 16;
        result |= emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
        emulator.Q = emulator.F;
    }

    private static void Overlap520(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A ^= emulator.IYH;
        // XOR starts from zero rather than 16, so H, N and C stay clear. Example: A=0x81 ^ 0x00
        // gives 0x81, so S=0x80, P/V=0x04 (two set bits) and F=0x84.
        int result = emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
        emulator.Q = emulator.F;
    }

    private static void Overlap521(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Same flag rule as Overlap520, with IYL as the operand.
        emulator.A ^= emulator.IYL;
        int result = emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
        emulator.Q = emulator.F;
    }

    private static void Overlap522(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR uses the same flag rule as XOR; only the operation differs.
        emulator.A |= emulator.IYH;
        int result = emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
        emulator.Q = emulator.F;
    }

    private static void Overlap523(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Same as Overlap522, with IYL as the operand.
        emulator.A |= emulator.IYL;
        int result = emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
        emulator.Q = emulator.F;
    }

    private static void Overlap524(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Compares A with IYH: it computes A minus the operand for the flags only and never writes
        // A back.
        byte accumulator = emulator.A;
        byte operand = emulator.IYH;
        int difference = accumulator - operand;
        int result = 1 << 1;
        // Unlike the subtract handlers, bits 3 and 5 come from the operand, not the difference.
        result |= operand & (1 << 3 | 1 << 5);
        result |= difference & 1 << 7;
        // An int difference that goes below zero has all high bits set, so bit 8 is the borrow.
        // Example: A=0x10, IYH=0x20 gives -16; S=0x80, C=1, bits 3/5 from 0x20, N=0x02, and
        // F=0xA3.
        result |= difference >> 8 & 1;
        // Overflow occurs when the operands differ in sign and the result's sign differs from A.
        // Bit 7 is shifted right by 5 into P/V (bit 2).
        result |= ((accumulator ^ operand) & (difference ^ accumulator) & 1 << 7) >> 5;
        // XOR of the two inputs and the result shows the carry into bit 4, which is the
        // half-borrow.
        result |= (accumulator ^ operand ^ difference) & 1 << 4;
        result |= Unsafe.BitCast<bool, byte>(difference == 0) << 6;
        emulator.F = (byte)result;
        emulator.Q = emulator.F;
    }

    private static void Overlap525(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte accumulator = emulator.A;
        // Same comparison as Overlap524, with IYL as the operand.
        byte operand = emulator.IYL;
        int difference = accumulator - operand;
        int result = 1 << 1;
        result |= operand & (1 << 3 | 1 << 5);
        result |= difference & 1 << 7;
        result |= difference >> 8 & 1;
        result |= ((accumulator ^ operand) & (difference ^ accumulator) & 1 << 7) >> 5;
        result |= (accumulator ^ operand ^ difference) & 1 << 4;
        result |= Unsafe.BitCast<bool, byte>(difference == 0) << 6;
        emulator.F = (byte)result;
        emulator.Q = emulator.F;
    }

    private static void Overlap526(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Leaves the DD table active, so the next opcode fetched is decoded through it.
        emulator.opcodeStepTable = OpcodeStepTablePrefixDD;
        emulator.Q = 0;
    }

    private static void Overlap527(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Loads PC straight from IY; no memory is read.
        emulator.PC = emulator.IY;
        emulator.Q = 0;
    }

    public unsafe void Reset()
    {
        // Returns every field to zero, false or the unprefixed table; nothing from the previous
        // state is kept.
        opcodeStepTable = OpcodeStepTableNoPrefix;
        address = 0;
        currentStep = 0;
        data = 0;
        halted = false;
        iff1 = false;
        iff2 = false;
        im = 0;
        interrupt = false;
        latch = 0;
        // Clears any deferred overlap, so a pending action from before the reset cannot run at the
        // next fetch.
        overlapPipeline = null;
        pins = 0;

        AF = 0;
        BC = 0;
        DE = 0;
        HL = 0;
        IR = 0;
        IX = 0;
        IY = 0;
        PC = 0;
        SP = 0;
        WZ = 0;

        Shadow_AF = 0;
        Shadow_BC = 0;
        Shadow_DE = 0;
        Shadow_HL = 0;

        Q = 0;
    }

    /// <summary>
    /// Layout: byte 0 is the table id, bytes 1-2 are the pipeline value (low byte first), and bytes
    /// 3-42 are the 40 bytes that start at field F.
    /// </summary>
    public unsafe void Serialize(Span<byte> destination)
    {
        // The length is checked before anything is written, so a short span is left untouched.
        if (destination.Length < SerializedSize)
        {
            throw new ArgumentException("The destination span is too small.", nameof(destination));
        }

        // Tables are matched by reference, so only the static table instances map to ids 0-6;
        // Restore uses the same numbers.
        if (opcodeStepTable == OpcodeStepTableNoPrefix)
        {
            destination[0] = 0;
        }
        else if (opcodeStepTable == OpcodeStepTablePrefixCB)
        {
            destination[0] = 1;
        }
        else if (opcodeStepTable == OpcodeStepTablePrefixDD)
        {
            destination[0] = 2;
        }
        else if (opcodeStepTable == OpcodeStepTablePrefixED)
        {
            destination[0] = 3;
        }
        else if (opcodeStepTable == OpcodeStepTablePrefixFD)
        {
            destination[0] = 4;
        }
        else if (opcodeStepTable == OpcodeStepTableDDCB)
        {
            destination[0] = 5;
        }
        else if (opcodeStepTable == OpcodeStepTableFDCB)
        {
            destination[0] = 6;
        }
        else
        {
            // Any other table object cannot be encoded, and this throws after the length check but
            // before byte 0 is written.
            throw new InvalidOperationException("Unknown opcode step table.");
        }

        // Little-endian split. Example: a step of 0x0123 is stored as 0x23 then 0x01.
        ushort step = SerializeOverlapPipeline();
        destination[1] = (byte)step;
        destination[2] = (byte)(step >> 8);
        // Pinning F and reading 40 bytes from its address copies the fields stored after it as raw
        // memory. The saved format therefore depends on the order and size of those fields.
        fixed (byte* registersPtr = &F)
        {
            new ReadOnlySpan<byte>(registersPtr, 40).CopyTo(destination.Slice(3, 40));
        }
    }

    public void Serialize(Stream stream)
    {
        // The buffer is on the stack, and exactly SerializedSize bytes are written to the stream.
        Span<byte> destination = stackalloc byte[SerializedSize];
        Serialize(destination);
        stream.Write(destination);
    }

    public static Z80StepEmulator Deserialize(ReadOnlySpan<byte> source)
    {
        // Builds a fresh instance and overwrites its table, pipeline and register bytes from the
        // source.
        Z80StepEmulator emulator = new();
        emulator.Restore(source);

        return emulator;
    }

    public static Z80StepEmulator Deserialize(Stream stream)
    {
        Span<byte> source = stackalloc byte[SerializedSize];
        // ReadExactly throws EndOfStreamException if the stream ends before SerializedSize bytes
        // have been read.
        stream.ReadExactly(source);

        return Deserialize(source);
    }

    public unsafe void Restore(ReadOnlySpan<byte> source)
    {
        // Checked first, so a short source leaves the emulator unchanged.
        if (source.Length < SerializedSize)
        {
            throw new ArgumentException("The source span is too small.", nameof(source));
        }

        byte opcodeTableType = source[0];
        // Undefined ids throw here; the pipeline and registers are not touched yet, but the table
        // has not changed either.
        opcodeStepTable = opcodeTableType switch
        {
            0 => OpcodeStepTableNoPrefix,
            1 => OpcodeStepTablePrefixCB,
            2 => OpcodeStepTablePrefixDD,
            3 => OpcodeStepTablePrefixED,
            4 => OpcodeStepTablePrefixFD,
            5 => OpcodeStepTableDDCB,
            6 => OpcodeStepTableFDCB,
            _ => throw new InvalidOperationException("Unknown opcode step table.")
        };

        // Rebuilds the pipeline value from its little-endian bytes, the reverse of Serialize.
        ushort pipelineSteps = (ushort)(source[1] | (source[2] << 8));
        RestoreOverlapPipeline(pipelineSteps);

        // Copies the 40 register bytes back over the fields that start at F, in the same raw
        // layout Serialize used.
        fixed (byte* registersPtr = &F)
        {
            source.Slice(3, 40).CopyTo(new Span<byte>(registersPtr, 40));
        }
    }

    public void Restore(Stream stream)
    {
        Span<byte> source = stackalloc byte[SerializedSize];
        // Reads a full state record from the stream, then applies it as for a span.
        stream.ReadExactly(source);
        Restore(source);
    }

    // ReSharper disable once UnusedParameter.Local
    private static void Error(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Reached for opcodes the tables do not implement; emulation cannot continue past one.
        throw new NotSupportedException("Opcode not supported");
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void Step0(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The deferred work of the previous instruction must finish before the next fetch. Its
        // register results must be in place before this instruction's steps read them.
        emulator.ExecuteOverlap();
        // Puts the opcode address on the bus and then advances PC past it.
        emulator.address = emulator.PC;
        emulator.PC++;
    }

    private static void Step1(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.IR;
        // Only the low 7 bits of R count and wrap; bit 7 keeps its value. Example: R=0x7F becomes
        // 0x00 and R=0xFF becomes 0x80.
        emulator.R = (byte)((emulator.R & 1 << 7) | ((emulator.R + 1) & 127));
    }

    /// <summary>
    /// Decodes the opcode in data through the active table without a bounds check, so every table
    /// needs an entry for each value data can hold. When the decoded step carries an overlap, that
    /// work is deferred until the next fetch and interrupts are checked now; when one could be taken, the
    /// overlap runs first, so DI and IM n act before the interrupt is sampled, as on the fast core.
    /// </summary>
    private static unsafe void Step2(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // This is Tp / Ts.
        emulator.currentStep = Unsafe.Add(
            ref MemoryMarshal.GetArrayDataReference(emulator.opcodeStepTable),
            (int)emulator.data);

        // Reads the decoded step's descriptor without a bounds check, so currentStep must be a
        // valid index into Steps.
        Step step = Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(Steps), (int)emulator.currentStep);
        if (step.Overlap != null)
        {
            // The overlap is stored and not run yet. Decoding jumps straight to NextStep, so the
            // next fetch step runs this instruction's remaining work.
            emulator.overlapPipeline = step.Overlap;
            emulator.currentStep = step.NextStep;
            // Non-short-circuit & on two bools: true only when an interrupt is pending and IFF1 is
            // set.
            if (emulator.interrupt & emulator.iff1)
            {
                emulator.ExecuteOverlap();
            }

            HandleInterrupts(emulator, ref actionRequired);

            return;
        }
    }

    private static void Step3(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // A prefix byte only changes the decode table and starts a new fetch at once; the
        // following opcode is then looked up in the CB table.
        emulator.opcodeStepTable = OpcodeStepTablePrefixCB;
        Step0(emulator, ref actionRequired);
    }

    private static void Step4(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The same prefix pattern, with the DD table.
        emulator.opcodeStepTable = OpcodeStepTablePrefixDD;
        Step0(emulator, ref actionRequired);
    }

    private static void Step5(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The same prefix pattern, with the ED table.
        emulator.opcodeStepTable = OpcodeStepTablePrefixED;
        Step0(emulator, ref actionRequired);
    }

    private static void Step6(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The same prefix pattern, with the FD table.
        emulator.opcodeStepTable = OpcodeStepTablePrefixFD;
        Step0(emulator, ref actionRequired);
    }

    private static void Step7(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Like Step0, but PC is not advanced, so the byte at PC is addressed again.
        emulator.ExecuteOverlap();
        emulator.address = emulator.PC;
    }

    private static void Step8(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Gives HandleInterrupts the chance to start an interrupt sequence at this point.
        HandleInterrupts(emulator, ref actionRequired);
    }

    private static void Step9(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.ExecuteOverlap();
        // Clearing both enable flags before the pushes stops a second maskable interrupt from
        // being accepted during the response.
        emulator.iff1 = false;
        emulator.iff2 = false;
        emulator.address = emulator.PC;
    }

    private static void Step10(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // SP is decremented before each write. The high byte of PC goes to SP-1 and the low byte
        // to SP-2, the usual push order.
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.PCH;
    }

    private static void Step11(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.PCL;
        // After both pushes, execution continues at fixed address 0x0038, and WZ follows PC.
        emulator.PC = 0x0038;
        emulator.WZ = 0x0038;
    }

    private static void Step12(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Keeps the byte read from the bus for a later step, because data is overwritten by the
        // pushes that follow.
        emulator.latch = emulator.data;
    }

    private static void Step13(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.PCL;
        emulator.Z = emulator.latch;
        emulator.W = emulator.I;
    }

    private static void Step14(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        // WZ is advanced so that Step15 addresses the second byte of the pair.
        emulator.WZ++;
    }

    private static void Step15(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
    }

    private static void Step16(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.W = emulator.data;
        emulator.Z = emulator.latch;
        // Joins the two bytes read, low first. Example: latch 0x34 and data 0x12 give PC=0x1234.
        emulator.PC = (ushort)((emulator.data << 8) | emulator.latch);
    }

    private static void Step18(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Reads the next operand byte at PC and moves PC past it.
        emulator.address = emulator.PC;
        emulator.PC++;
    }

    private static void Step19(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.C = emulator.data;
    }

    private static void Step20(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.B = emulator.data;
    }

    /// <summary>
    /// Ends an instruction that changes no flags: Q is cleared. currentStep is reset to fetch the
    /// next opcode unless HandleInterrupts reports that it took over.
    /// </summary>
    private static void Step21(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step22(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.BC;
        emulator.data = emulator.A;
        // WZ becomes A in the high byte and C+1 in the low byte. Only the low byte is incremented,
        // with no carry. Example: C=0xFF gives Z=0x00.
        emulator.Z = (byte)(emulator.C + 1);
        emulator.W = emulator.A;
    }

    private static void Step23(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.BC++;
    }

    /// <summary>
    /// Adds BC to HL as a 16-bit add. S, Z and P/V keep their values; bits 3 and 5 come from the
    /// high byte of the sum.
    /// </summary>
    private static void Step28(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        ushort bc = emulator.HL;
        ushort operand = emulator.BC;
        int sum = bc + operand;
        int result = sum >> 8;

        emulator.HL = (ushort)sum;
        // WZ is set from the value of HL before the add, plus one.
        emulator.WZ = (ushort)(bc + 1);

        result &= 1 << 3 | 1 << 5;
        result |= emulator.F & (1 << 2 | 1 << 6 | 1 << 7);
        // Bit 16 of the int sum is the carry out of the 16-bit add.
        result |= sum >> 16 & 1;
        // Bit 12 of the XOR shows the carry out of bit 11; shifting right by 8 moves it to H.
        // Example: 0x0FFF+0x0001 sets it.
        result |= ((bc ^ sum ^ operand) & (1 << 12)) >> 8;
        emulator.F = (byte)result;
    }

    private static void Step29(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Ends an instruction that did write flags, so Q takes the new F; it otherwise matches
        // Step21.
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step30(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.BC;
    }

    private static void Step31(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.A = emulator.data;
        // WZ is set to the address that was read plus one, a full 16-bit increment.
        emulator.WZ = (ushort)(emulator.BC + 1);
    }

    private static void Step32(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.BC--;
    }

    private static void Step36(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Decrements B, then tests it. At zero the instruction ends without the jump; otherwise PC
        // moves by the signed displacement in data.
        emulator.B--;
        if (emulator.B == 0)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
        else
        {
            // Casting to sbyte makes the displacement signed. Example: 0xFE moves PC back by 2
            // from the address after the operand.
            emulator.PC = (ushort)(emulator.PC + (sbyte)emulator.data);
            emulator.WZ = emulator.PC;
        }
    }

    private static void Step37(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.E = emulator.data;
    }

    private static void Step38(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.D = emulator.data;
    }

    private static void Step39(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.DE;
        emulator.data = emulator.A;
        // Same rule as Step22, but the low byte comes from E, with the same wrap without carry.
        emulator.Z = (byte)(emulator.E + 1);
        emulator.W = emulator.A;
    }

    private static void Step40(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.DE++;
    }

    private static void Step44(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // An unconditional relative jump: PC moves by the signed byte in data, and WZ follows PC.
        emulator.PC = (ushort)(emulator.PC + (sbyte)emulator.data);
        emulator.WZ = emulator.PC;
    }

    private static void Step45(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Same 16-bit add and flag rule as Step28, adding DE to HL.
        ushort hl = emulator.HL;
        ushort operand = emulator.DE;
        int sum = hl + operand;
        int result = sum >> 8;
        
        emulator.HL = (ushort)sum;
        emulator.WZ = (ushort)(hl + 1);

        result &= 1 << 3 | 1 << 5;
        result |= emulator.F & (1 << 2 | 1 << 6 | 1 << 7);
        result |= sum >> 16 & 1;
        result |= ((hl ^ sum ^ operand) & (1 << 12)) >> 8;
        emulator.F = (byte)result;
    }

    private static void Step46(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.DE;
    }

    private static void Step47(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.A = emulator.data;
        // WZ is set to DE+1, matching the BC form in Step31.
        emulator.WZ = (ushort)(emulator.DE + 1);
    }

    private static void Step48(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.DE--;
    }

    private static void Step52(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // When Z (bit 6) is set, the instruction ends here, so the steps after it do not run.
        if ((emulator.F & (1 << 6)) == (1 << 6))
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    private static void Step53(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.L = emulator.data;
    }

    private static void Step54(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.H = emulator.data;
    }

    private static void Step55(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.Z = emulator.data;
    }

    private static void Step56(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.W = emulator.data;
    }

    private static void Step57(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        // Writes L to WZ first and H to WZ+1 next, low byte first.
        emulator.data = emulator.L;
        emulator.WZ++;
    }

    private static void Step58(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.H;
    }

    private static void Step59(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.HL++;
    }

    private static void Step63(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The opposite condition of Step52: the instruction ends here when Z is clear.
        if ((emulator.F & (1 << 6)) == 0)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    private static void Step64(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Adds HL to itself with the same flag rule as Step28. The operand equals HL, so this
        // doubles HL.
        ushort hl = emulator.HL;
        ushort operand = emulator.HL;
        int sum = hl + operand;
        int result = sum >> 8;
        
        emulator.HL = (ushort)sum;
        emulator.WZ = (ushort)(hl + 1);

        result &= 1 << 3 | 1 << 5;
        result |= emulator.F & (1 << 2 | 1 << 6 | 1 << 7);
        result |= sum >> 16 & 1;
        result |= ((hl ^ sum ^ operand) & (1 << 12)) >> 8;
        emulator.F = (byte)result;
    }

    private static void Step65(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.WZ++;
    }

    private static void Step66(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
    }

    private static void Step67(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.HL--;
    }

    private static void Step71(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Ends the instruction here when the carry flag (bit 0) is set.
        if ((emulator.F & (1 << 0)) == (1 << 0))
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    private static void Step72(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SPL = emulator.data;
    }

    private static void Step73(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SPH = emulator.data;
    }

    private static void Step74(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.A;
        // Only the low byte Z is incremented, so WZ becomes A in the high byte and the low address
        // byte plus one, wrapping within the byte.
        emulator.Z++;
        emulator.W = emulator.A;
    }

    private static void Step75(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP++;
    }

    private static void Step76(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
    }

    private static void Step77(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Increments the byte read in data; a later step writes it back. Carry is kept and N is
        // cleared.
        emulator.data++;
        int result = emulator.data & (1 << 3 | 1 << 5);
        result |= emulator.F & (1 << 0);
        // Overflow happens only when 0x7F becomes 0x80. H is set when the low nibble wraps to 0,
        // for example 0x0F becoming 0x10.
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0x80) << 2;
        result |= Unsafe.BitCast<bool, byte>((emulator.data & 0x0F) == 0) << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        result |= emulator.data & (1 << 7);
        emulator.F = (byte)result;
    }

    private static void Step78(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Decrements data and sets N (bit 1); carry is kept.
        emulator.data--;
        int result = 1 << 1;
        result |= emulator.data & (1 << 3 | 1 << 5);
        result |= emulator.F & (1 << 0);
        // Overflow happens only when 0x80 becomes 0x7F. H is set when the low nibble borrows,
        // which leaves 0x0F.
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0x7F) << 2;
        result |= Unsafe.BitCast<bool, byte>((emulator.data & 0x0F) == 0x0F) << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        result |= emulator.data & (1 << 7);
        emulator.F = (byte)result;
    }

    private static void Step79(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
    }

    private static void Step81(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Ends the instruction here when carry is clear.
        if ((emulator.F & (1 << 0)) == 0)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    private static void Step82(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Same 16-bit add and flag rule as Step28, adding SP to HL.
        ushort hl = emulator.HL;
        ushort operand = emulator.SP;
        int sum = hl + operand;
        int result = sum >> 8;
        
        emulator.HL = (ushort)sum;
        emulator.WZ = (ushort)(hl + 1);

        result &= 1 << 3 | 1 << 5;
        result |= emulator.F & (1 << 2 | 1 << 6 | 1 << 7);
        result |= sum >> 16 & 1;
        result |= ((hl ^ sum ^ operand) & (1 << 12)) >> 8;
        emulator.F = (byte)result;
    }

    private static void Step83(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.A = emulator.data;
    }

    private static void Step84(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
    }

    private static void Step130(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Sets up a write of B to the address in HL; Steps131-137 do the same for C, D, E, H, L
        // and A.
        emulator.address = emulator.HL;
        emulator.data = emulator.B;
    }

    private static void Step131(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.C;
    }

    private static void Step132(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.D;
    }

    private static void Step133(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.E;
    }

    private static void Step134(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.H;
    }

    private static void Step135(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.L;
    }

    private static void Step137(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.data = emulator.A;
    }

    private static void Step151(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte accumulator = emulator.A;
        byte operand = emulator.data;
        // Adds data to A and ends the instruction in the same step. Example: 0x7F+0x01=0x80 gives
        // S, V (0x04) and H (0x10), so F=0x94.
        int sum = accumulator + operand;

        emulator.A = (byte)sum;

        int result = sum & (1 << 3 | 1 << 5 | 1 << 7);
        result |= sum >> 8 & 1;
        // Overflow is set when the result's sign differs from the sign of both inputs.
        result |= ((sum ^ accumulator) & (sum ^ operand) & 1 << 7) >> 5;
        result |= (accumulator ^ operand ^ sum) & 1 << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;

        emulator.Q = emulator.F;

        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step159(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte accumulator = emulator.A;
        byte operand = emulator.data;
        // Same as Step151, but the incoming carry (bit 0 of F) is added. This step does not update
        // Q or end the instruction.
        int sum = accumulator + operand + (emulator.F & (1 << 0));

        emulator.A = (byte)sum;

        int result = sum & (1 << 3 | 1 << 5 | 1 << 7);
        result |= sum >> 8 & 1;
        result |= ((sum ^ accumulator) & (sum ^ operand) & 1 << 7) >> 5;
        result |= (accumulator ^ operand ^ sum) & 1 << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
    }

    private static void Step167(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte accumulator = emulator.A;
        byte operand = emulator.data;
        // Subtracts data from A. N is set; S, Y and X come from the result; C comes from the
        // borrow into bit 8.
        int difference = accumulator - operand;

        emulator.A = (byte)difference;

        int result = 1 << 1;
        result |= difference & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (difference >> 8) & 1;
        result |= ((accumulator ^ operand) & (difference ^ accumulator) & 1 << 7) >> 5;
        result |= (accumulator ^ operand ^ difference) & 1 << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
    }

    private static void Step175(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte accumulator = emulator.A;
        byte operand = emulator.data;
        // Like Step167, but the old carry is also subtracted. Example: A=0x00, data 0x00 and C=1
        // give 0xFF, with C and H set.
        int difference = accumulator - operand - (emulator.F & (1 << 0));

        emulator.A = (byte)difference;

        int result = 1 << 1;
        result |= difference & (1 << 3 | 1 << 5 | 1 << 7);
        result |= difference >> 8 & 1;
        result |= ((accumulator ^ operand) & (difference ^ accumulator) & 1 << 7) >> 5;
        result |= (accumulator ^ operand ^ difference) & 1 << 4;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
    }

    private static void Step183(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.A &= emulator.data;
        // AND always sets H. The flags follow the same rule as Overlap518.
        int result = 1 << 4;
        result |= emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
    }

    private static void Step191(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.A ^= emulator.data;
        // XOR flags: S, Y, X and Z come from the result, P/V is even parity, and H, N and C are
        // cleared.
        int result = emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
    }

    private static void Step199(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.A |= emulator.data;
        // OR uses the same flag rule as XOR.
        int result = emulator.A & (1 << 3 | 1 << 5 | 1 << 7);
        result |= (~BitOperations.PopCount(emulator.A) & 1) << 2;
        result |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)result;
    }

    private static void Step207(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        byte accumulator = emulator.A;
        byte operand = emulator.data;
        // Compare: A is left unchanged; bits 3 and 5 come from the operand, as in Overlap524.
        int difference = accumulator - operand;
        int result = 1 << 1;
        result |= operand & (1 << 3 | 1 << 5);
        result |= difference & 1 << 7;
        result |= difference >> 8 & 1;
        result |= ((accumulator ^ operand) & (difference ^ accumulator) & 1 << 7) >> 5;
        result |= (accumulator ^ operand ^ difference) & 1 << 4;
        result |= Unsafe.BitCast<bool, byte>(difference == 0) << 6;
        emulator.F = (byte)result;
    }

    private static void Step209(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Reads the byte at SP, then increments SP, which is the pop order.
        emulator.address = emulator.SP;
        emulator.SP++;
    }

    private static void Step210(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.W = emulator.data;
        // Combines the high byte just read with the Z read earlier. Example: Z=0x00 and data 0x80
        // give PC=0x8000.
        emulator.PC = (ushort)((emulator.data << 8) | emulator.Z);
    }

    private static void Step211(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Jumps to WZ only when Z is clear; the instruction ends in either case.
        if ((emulator.F & (1 << 6)) == 0)
        {
            emulator.PC = emulator.WZ;
        }

        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step212(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.PCH;
    }

    private static void Step213(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The second push writes the low byte of PC, then loads PC from WZ, so the pushed return
        // address is the one from before the jump.
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.PCL;
        emulator.PC = emulator.WZ;
    }

    private static void Step214(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // Pushes B and then C (Step215), using the same pre-decrement order as the PC pushes.
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.B;
    }

    private static void Step215(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.C;
    }

    private static void Step216(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.PC;
        emulator.PC++;
    }

    private static void Step217(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.PCL;
        // After pushing PC, both PC and WZ become 0, a fixed target address.
        emulator.PC = 0;
        emulator.WZ = 0;
    }

    private static void Step218(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The opposite of Step211: jumps to WZ only when Z is set, then ends the instruction.
        if ((emulator.F & (1 << 6)) == (1 << 6))
        {
            emulator.PC = emulator.WZ;
        }

        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }
}
