/*
 * Micro-steps of a Z80 emulator: each static method does one slice of an instruction by reading
 * and writing the shared emulator state. That state covers the registers, the flag byte F, the
 * internal WZ and Q values, and the address/data pair that memory and port cycles use. Step687
 * turns a fetched opcode byte into a step number through opcodeStepTable and the Steps array, and
 * many steps put opcodeStepTable back to the unprefixed table. Steps that finish an instruction
 * call HandleInterrupts and, when it returns false, set currentStep to 0. Flag bytes follow the
 * Z80 layout, so masks 168, 193 and 40 select bits 7/5/3, 7/6/0 and 5/3.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    /// <summary>
    /// Dispatches the opcode byte held in data to its first step, and starts an overlapped step
    /// sequence when that step carries one.
    /// </summary>
    private static unsafe void Step687(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        // The byte in data indexes opcodeStepTable with no bounds check, so data must stay below
        // the table's length; the entry read is a step number.
        emulator.currentStep = Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(emulator.opcodeStepTable), (int)emulator.data);
        // Steps is read the same unchecked way, so every value stored in an opcode step table must
        // be a valid index into Steps.
        var step = Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(Steps), emulator.currentStep);
        // With an Overlap, the pipeline is handed over and execution moves on to NextStep, then
        // interrupts get a chance; without one, currentStep keeps the looked-up step and no
        // interrupt check is made.
        if (step.Overlap != null)
        {
            emulator.overlapPipeline = step.Overlap;
            emulator.currentStep = step.NextStep;

            // A true result returns before the reset below, leaving opcodeStepTable as it was.
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }
        }

        // Later dispatches use the unprefixed table until some step selects another one.
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
    }

    /// <summary>
    /// Conditional exit on the carry bit: when carry is set the instruction ends here; when clear,
    /// currentStep is left untouched.
    /// </summary>
    private static void Step688(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        if ((emulator.F & 1) == 1)
        {
            // Q is cleared because this path ends the instruction without changing F.
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            // Step 0 is where the next instruction begins once no interrupt has taken over.
            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Mirror of Step688: the instruction ends only when the carry bit is clear.
    /// </summary>
    private static void Step689(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        if ((emulator.F & 1) == 0)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Conditional exit on bit 2 (parity/overflow): the instruction ends when it is set.
    /// </summary>
    private static void Step691(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        if ((emulator.F & 4) == 4)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Points address at the stack top for the memory cycle that follows.
    /// </summary>
    private static void Step692(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.SP;
    }

    /// <summary>
    /// Puts the high byte of IX in data so the next memory cycle can write it.
    /// </summary>
    private static void Step693(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.data = emulator.IXH;
    }

    /// <summary>
    /// Puts the low byte of IX in data for a write at the current stack top, with SP left
    /// unchanged.
    /// </summary>
    private static void Step694(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.SP;
        emulator.data = emulator.IXL;
    }

    /// <summary>
    /// Copies the 16-bit value assembled in WZ into IX and finishes the instruction without
    /// touching F, so Q becomes 0.
    /// </summary>
    private static void Step695(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.IX = emulator.WZ;
        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Pre-decrements SP before the high byte of IX is written; Step697 then writes the low byte
    /// one address lower.
    /// </summary>
    private static void Step696(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.IXH;
    }

    /// <summary>
    /// Second half of the push sequence: IXL goes to the next lower stack address.
    /// </summary>
    private static void Step697(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.SP--;
        emulator.address = emulator.SP;
        emulator.data = emulator.IXL;
    }

    /// <summary>
    /// Conditional exit on bit 2: the instruction ends when parity/overflow is clear.
    /// </summary>
    private static void Step698(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        if ((emulator.F & 4) == 0)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Conditional exit on bit 7: the instruction ends when the sign bit is set.
    /// </summary>
    private static void Step702(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        if ((emulator.F & 128) == 128)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    /// <summary>
    /// Conditional exit on bit 7: the instruction ends when the sign bit is clear.
    /// </summary>
    private static void Step704(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        if ((emulator.F & 128) == 0)
        {
            emulator.Q = 0;
            if (HandleInterrupts(emulator, ref actionRequired))
            {
                return;
            }

            emulator.currentStep = 0;
        }
    }

    private static void Step705(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.SP = emulator.IX;
    }

    /// <summary>
    /// Sets both interrupt flip-flops and goes straight to step 1, with the fetch address already
    /// taken from PC.
    /// </summary>
    private static void Step706(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.iff1 = true;
        emulator.iff2 = true;
        emulator.Q = 0;
        emulator.address = emulator.PC;
        emulator.PC++;
        // Unlike the other finishing steps, this one never calls HandleInterrupts, so no interrupt
        // is checked at this instruction boundary even though iff1 was just set.
        emulator.currentStep = 1;
    }

    /// <summary>
    /// Puts the port number from BC on address for the port read that follows.
    /// </summary>
    private static void Step708(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
    }

    /// <summary>
    /// WZ takes BC + 1, which wraps to 0 when BC is 0xFFFF.
    /// </summary>
    private static void Step709(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.BC + 1);
    }

    /// <summary>
    /// Stores the byte read into B and rebuilds F from it: S, Y and X are copied from the value and
    /// carry is kept. Parity is set when the count of one bits is even, zero is set for 0, and H
    /// and N end up clear. For data 0x80: 0x80 &amp; 168 = 0x80, the popcount is 1 so parity stays
    /// 0, giving F = 0x80 plus the old carry.
    /// </summary>
    private static void Step710(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.B = emulator.data;
        var register = emulator.data & 168;
        register |= emulator.F & 1;
        // PopCount's low bit is 1 for an odd count; inverting it gives 1 for even parity, and the
        // shift places it in bit 2.
        register |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)register;
        // Q mirrors the flags this step produced.
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Sets up a port write of B to the port in BC.
    /// </summary>
    private static void Step711(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.B;
    }

    /// <summary>
    /// WZ takes BC + 1 in the port-write sequence as well.
    /// </summary>
    private static void Step712(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.BC + 1);
    }

    /// <summary>
    /// Subtracts BC and the carry from HL in a wider int, so a borrow shows up as a negative
    /// result. N is always set. For example, HL 0x0000, BC 0x0001 with carry clear gives -1: HL
    /// 0xFFFF, S/Y/X from 0xFF, carry and half-carry set, no overflow, so F = 0xBB.
    /// </summary>
    private static void Step713(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.BC;
        var result = n - m - (emulator.F & 1);
        var resultUShort = (ushort)result;
        // The arithmetic shift keeps bits 15..8 in the low byte, so masking with 168 gives S, Y
        // and X of the 16-bit result.
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = 2;
        register |= resultByte & 168;
        // For a negative int result bit 16 is 1, which serves as the borrow out of bit 15.
        register |= (result >> 16) & 1;
        // Overflow happens when the operands differ in sign and the result's sign differs from
        // HL's; bit 15 shifted down by 13 lands on bit 2.
        register |= ((n ^ m) & (result ^ n) & 0x8000) >> 13;
        // Bit 12 of the three-way XOR is the borrow into bit 12, shifted down to the half-carry
        // bit 4.
        register |= ((n ^ m ^ result) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Writes C to the address in WZ and advances WZ, so Step715 writes B to the following byte:
    /// the low byte goes first.
    /// </summary>
    private static void Step714(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.C;
        emulator.WZ += 1;
    }

    private static void Step715(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.B;
    }

    /// <summary>
    /// Copies iff2 back into iff1 before finishing.
    /// </summary>
    private static void Step717(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.iff1 = emulator.iff2;
        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step719(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.I = emulator.A;
        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Same load-and-flag pattern as Step710, with the result in C.
    /// </summary>
    private static void Step720(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.C = emulator.data;
        var register = emulator.data & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step721(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.C;
    }

    /// <summary>
    /// Adds BC and the carry to HL in a wider int so the carry out lands in bit 16. N ends up
    /// clear. For example, HL 0x7FFF, BC 0x0001 with carry clear gives 0x8000: sign, overflow and
    /// half-carry are set, so F = 0x94.
    /// </summary>
    private static void Step722(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.BC;
        var result = n + m + (emulator.F & 1);
        var resultUShort = (ushort)result;
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = resultByte & 168;
        register |= (result >> 16) & 1;
        // Overflow is set when the result's sign differs from both operands' signs, which is only
        // possible when those two signs match.
        register |= ((result ^ n) & (result ^ m) & 0x8000) >> 13;
        register |= ((n ^ result ^ m) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Loads R from A with no flag change; Q is cleared.
    /// </summary>
    private static void Step723(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.R = emulator.A;
        emulator.Q = 0;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Same load-and-flag pattern as Step710, with the result in D.
    /// </summary>
    private static void Step724(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.D = emulator.data;
        var register = emulator.data & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step725(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.D;
    }

    /// <summary>
    /// Same subtract-with-carry as Step713, using DE as the second operand.
    /// </summary>
    private static void Step726(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.DE;
        var result = n - m - (emulator.F & 1);
        var resultUShort = (ushort)result;
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = 2;
        register |= resultByte & 168;
        register |= (result >> 16) & 1;
        register |= ((n ^ m) & (result ^ n) & 0x8000) >> 13;
        register |= ((n ^ m ^ result) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Writes E to WZ and then D to WZ + 1, keeping the low-byte-first order.
    /// </summary>
    private static void Step727(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.E;
        emulator.WZ += 1;
    }

    private static void Step728(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.D;
    }

    private static void Step730(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.A = emulator.I;
        var n = emulator.I;
        var register = n & 168;
        register |= emulator.F & 1;
        register |= Unsafe.BitCast<bool, byte>(emulator.iff2) << 2;
        register |= Unsafe.BitCast<bool, byte>(n == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Same load-and-flag pattern as Step710, with the result in E.
    /// </summary>
    private static void Step731(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.E = emulator.data;
        var register = emulator.data & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step732(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.E;
    }

    /// <summary>
    /// Same add-with-carry as Step722, using DE.
    /// </summary>
    private static void Step733(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.DE;
        var result = n + m + (emulator.F & 1);
        var resultUShort = (ushort)result;
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = resultByte & 168;
        register |= (result >> 16) & 1;
        register |= ((result ^ n) & (result ^ m) & 0x8000) >> 13;
        register |= ((n ^ result ^ m) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Copies R into A with the same flag rule as Step730: bit 2 comes from iff2.
    /// </summary>
    private static void Step735(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.A = emulator.R;
        var n = emulator.R;
        var register = n & 168;
        register |= emulator.F & 1;
        register |= Unsafe.BitCast<bool, byte>(emulator.iff2) << 2;
        register |= Unsafe.BitCast<bool, byte>(n == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Same load-and-flag pattern as Step710, with the result in H.
    /// </summary>
    private static void Step736(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.H = emulator.data;
        var register = emulator.data & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step737(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.H;
    }

    /// <summary>
    /// HL minus itself minus carry: the result is 0 with carry clear (Z set) or -1 with carry set
    /// (HL 0xFFFF, carry and half-carry set).
    /// </summary>
    private static void Step738(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.HL;
        var result = n - m - (emulator.F & 1);
        var resultUShort = (ushort)result;
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = 2;
        register |= resultByte & 168;
        register |= (result >> 16) & 1;
        register |= ((n ^ m) & (result ^ n) & 0x8000) >> 13;
        register |= ((n ^ m ^ result) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Rotates nibbles right between A and the memory byte in data. A's low nibble takes data's low
    /// nibble, and data becomes its own high nibble moved down with A's old low nibble on top. For
    /// A 0x12 and data 0x34, A becomes 0x14 and data 0x23. Flags come from the new A with carry
    /// kept; address is set to HL so the rotated byte can be written back.
    /// </summary>
    private static void Step739(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var n = emulator.A & 15;
        emulator.A = (byte)(emulator.A & 0xF0 | emulator.data & 15);
        emulator.data = (byte)(emulator.data >> 4 | n << 4);
        var register = emulator.A & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)register;
        emulator.WZ = (ushort)(emulator.HL + 1);
        emulator.address = emulator.HL;
    }

    /// <summary>
    /// Same load-and-flag pattern as Step710, with the result in L.
    /// </summary>
    private static void Step740(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.L = emulator.data;
        var register = emulator.data & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step741(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.L;
    }

    /// <summary>
    /// HL doubled plus carry; since both operands are HL, overflow reduces to bit 15 changing.
    /// </summary>
    private static void Step742(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.HL;
        var result = n + m + (emulator.F & 1);
        var resultUShort = (ushort)result;
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = resultByte & 168;
        register |= (result >> 16) & 1;
        register |= ((result ^ n) & (result ^ m) & 0x8000) >> 13;
        register |= ((n ^ result ^ m) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Rotates nibbles left: A's low nibble takes data's high nibble, and data shifts up four bits
    /// with A's old low nibble below. The byte cast drops the bits pushed out. For A 0x12 and data
    /// 0x34, A becomes 0x13 and data 0x42.
    /// </summary>
    private static void Step743(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var n = emulator.A & 15;
        emulator.A = (byte)(emulator.A & 0xF0 | emulator.data >> 4);
        emulator.data = (byte)(emulator.data << 4 | n);
        var register = emulator.A & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
        emulator.F = (byte)register;
        emulator.WZ = (ushort)(emulator.HL + 1);
        emulator.address = emulator.HL;
    }

    /// <summary>
    /// Sets flags from the byte read, exactly as Step710 does, but stores the byte in no register.
    /// </summary>
    private static void Step744(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var n = emulator.data & 168;
        n |= emulator.F & 1;
        n |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        n |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)n;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Sets up a port write of the constant 0 to the port in BC.
    /// </summary>
    private static void Step745(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = 0;
    }

    /// <summary>
    /// Same subtract-with-carry as Step713, using SP.
    /// </summary>
    private static void Step746(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.SP;
        var result = n - m - (emulator.F & 1);
        var resultUShort = (ushort)result;
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = 2;
        register |= resultByte & 168;
        register |= (result >> 16) & 1;
        register |= ((n ^ m) & (result ^ n) & 0x8000) >> 13;
        register |= ((n ^ m ^ result) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Writes SP low byte then high byte through WZ, in the same order as Step714 and Step715.
    /// </summary>
    private static void Step747(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.SPL;
        emulator.WZ++;
    }

    private static void Step748(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.WZ;
        emulator.data = emulator.SPH;
    }

    /// <summary>
    /// Same load-and-flag pattern as Step710, with the result in A.
    /// </summary>
    private static void Step749(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.A = emulator.data;
        var register = emulator.data & 168;
        register |= emulator.F & 1;
        register |= (~BitOperations.PopCount((uint)emulator.data) & 1) << 2;
        register |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step750(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.BC;
        emulator.data = emulator.A;
    }

    /// <summary>
    /// Same add-with-carry as Step722, using SP.
    /// </summary>
    private static void Step751(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        var n = emulator.HL;
        var m = emulator.SP;
        var result = n + m + (emulator.F & 1);
        var resultUShort = (ushort)result;
        var resultByte = result >> 8;
        emulator.HL = (ushort)result;
        emulator.WZ = (ushort)(n + 1);
        var register = resultByte & 168;
        register |= (result >> 16) & 1;
        register |= ((result ^ n) & (result ^ m) & 0x8000) >> 13;
        register |= ((n ^ result ^ m) & 0x1000) >> 8;
        register |= Unsafe.BitCast<bool, byte>(resultUShort == 0) << 6;
        emulator.F = (byte)register;
    }

    /// <summary>
    /// Source address taken from HL, which then moves forward; Step753 does the same for the
    /// destination in DE.
    /// </summary>
    private static void Step752(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL++;
    }

    private static void Step753(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.DE;
        emulator.DE++;
    }

    /// <summary>
    /// Finishes a block copy step. BC is decremented; S, Z and carry are kept (mask 193), H and N
    /// are cleared, and parity/overflow reports BC != 0. Bits 3 and 5 come from bits 3 and 1 of A
    /// plus the copied byte. For A 0x01 and data 0x02 the sum is 3, so bit 5 is set and bit 3 is
    /// clear.
    /// </summary>
    private static void Step754(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var n = emulator.A + emulator.data;
        emulator.BC--;
        var register = emulator.F & 193;
        register |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        register |= Unsafe.BitCast<bool, byte>((n & 8) != 0) << 3;
        register |= Unsafe.BitCast<bool, byte>((n & 2) != 0) << 5;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Compares A with the memory byte without storing the difference. BC counts down and WZ moves
    /// forward, N is set, carry is kept, and parity/overflow reports BC != 0. For A 0x10 and data
    /// 0x01 the result is 0x0F: half-borrow is set, and 0x0F - 1 = 0x0E gives both bit 3 and bit 5.
    /// </summary>
    private static void Step755(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.BC--;
        emulator.WZ++;
        var n = emulator.A;
        var data = emulator.data;
        var result = n - data;
        // Bit 4 of the three-way XOR is the borrow out of the low nibble, giving 1 or 0.
        var n1 = ((n ^ data ^ result) & 16) >> 4;
        // Bits 3 and 5 are taken from the difference minus the half-borrow rather than from the
        // raw result.
        var n2 = result - n1;
        var n3 = n2 & 8;
        var n4 = n2 & 2;
        var register = 2;
        // The int result is negative when data exceeds A, and bit 7 of its two's-complement form
        // still gives the sign of the 8-bit difference.
        register |= result & 128;
        register |= emulator.F & 1;
        register |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        register |= Unsafe.BitCast<bool, byte>(n3 != 0) << 3;
        register |= Unsafe.BitCast<bool, byte>(n1 != 0) << 4;
        register |= Unsafe.BitCast<bool, byte>(n4 != 0) << 5;
        register |= Unsafe.BitCast<bool, byte>(result == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    private static void Step756(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
    }

    /// <summary>
    /// Puts the port number in BC on address for a block port transfer.
    /// </summary>
    private static void Step757(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.BC;
    }

    /// <summary>
    /// WZ uses BC before B is decremented, so it is one past the port address as it stood at entry.
    /// </summary>
    private static void Step758(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.BC + 1);
        --emulator.B;
    }

    /// <summary>
    /// Finishes an incrementing block input. The byte in data goes to HL, which then advances, and
    /// the flags come from data plus (C + 1) truncated to 8 bits. Carry and half-carry are both set
    /// when that sum exceeds 255, N copies bit 7 of data, and parity covers (sum &amp; 7) XOR B. S,
    /// Z, Y and X come from the already decremented B. For data 0xF0 and C 0x1F the sum is 0x110,
    /// so carry and half-carry are set.
    /// </summary>
    private static void Step759(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.HL++;
        var n = emulator.C + 1;
        var n1 = emulator.data + (n & byte.MaxValue);
        var n2 = (n1 & 7) ^ emulator.B;
        var n3 = emulator.B & 40;
        n3 |= Unsafe.BitCast<bool, byte>(n1 > byte.MaxValue);
        // Bit 7 of data shifted right by 6 lands on bit 1, the N flag.
        n3 |= (emulator.data & 128) >> 6;
        // The byte cast limits parity to the 8 bits of (sum & 7) XOR B.
        n3 |= (~BitOperations.PopCount((uint)(byte)n2) & 1) << 2;
        n3 |= Unsafe.BitCast<bool, byte>(n1 > byte.MaxValue) << 4;
        n3 |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        n3 |= emulator.B & 128;
        emulator.F = (byte)n3;
    }

    /// <summary>
    /// Source address taken from HL, which then advances, before B counts down in Step761.
    /// </summary>
    private static void Step760(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.HL++;
    }

    private static void Step761(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        --emulator.B;
    }

    /// <summary>
    /// Output-side flags: same rules as Step759, except the sum uses L rather than C + 1. L is read
    /// as it stands at this step, after any HL change made earlier in the sequence.
    /// </summary>
    private static void Step762(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        var n1 = emulator.data + (emulator.L & byte.MaxValue);
        var n2 = (n1 & 7) ^ emulator.B;
        var n3 = emulator.B & 40;
        n3 |= Unsafe.BitCast<bool, byte>(n1 > byte.MaxValue);
        n3 |= (emulator.data & 128) >> 6;
        n3 |= (~BitOperations.PopCount((uint)(byte)n2) & 1) << 2;
        n3 |= Unsafe.BitCast<bool, byte>(n1 > byte.MaxValue) << 4;
        n3 |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        n3 |= emulator.B & 128;
        emulator.F = (byte)n3;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Decrementing forms of Step752 and Step753: HL and DE move backward after supplying the
    /// address.
    /// </summary>
    private static void Step763(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.opcodeStepTable = Z80StepEmulator.OpcodeStepTableNoPrefix;
        emulator.address = emulator.HL;
        emulator.HL--;
    }

    private static void Step764(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.DE;
        emulator.DE--;
    }

    /// <summary>
    /// Same compare as Step755, with WZ moving backward to match the decrementing direction.
    /// </summary>
    private static void Step765(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.BC--;
        emulator.WZ--;
        var n = emulator.A;
        var data = emulator.data;
        var result = n - data;
        var n1 = ((n ^ data ^ result) & 16) >> 4;
        var n2 = result - n1;
        var n3 = n2 & 8;
        var n4 = n2 & 2;
        var register = 2;
        register |= result & 128;
        register |= emulator.F & 1;
        register |= Unsafe.BitCast<bool, byte>(emulator.BC != 0) << 2;
        register |= Unsafe.BitCast<bool, byte>(n3 != 0) << 3;
        register |= Unsafe.BitCast<bool, byte>(n1 != 0) << 4;
        register |= Unsafe.BitCast<bool, byte>(n4 != 0) << 5;
        register |= Unsafe.BitCast<bool, byte>(result == 0) << 6;
        emulator.F = (byte)register;
        emulator.Q = emulator.F;
        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }

    /// <summary>
    /// Same as Step758 but WZ is one below BC, taken before B is decremented; it wraps to 0xFFFF
    /// when BC is 0.
    /// </summary>
    private static void Step766(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.BC - 1);
        --emulator.B;
    }

    /// <summary>
    /// Decrementing input flags: same rules as Step759, with the sum using (C - 1) &amp; 0xFF, so C
    /// 0 gives 0xFF.
    /// </summary>
    private static void Step767(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.HL--;
        var n = emulator.C - 1;
        var n1 = emulator.data + (n & byte.MaxValue);
        var n2 = (n1 & 7) ^ emulator.B;
        var n3 = emulator.B & 40;
        n3 |= Unsafe.BitCast<bool, byte>(n1 > byte.MaxValue);
        n3 |= (emulator.data & 128) >> 6;
        n3 |= (~BitOperations.PopCount((uint)(byte)n2) & 1) << 2;
        n3 |= Unsafe.BitCast<bool, byte>(n1 > byte.MaxValue) << 4;
        n3 |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        n3 |= emulator.B & 128;
        emulator.F = (byte)n3;
    }

    /// <summary>
    /// Source address from HL, which then moves back by one.
    /// </summary>
    private static void Step768(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.address = emulator.HL;
        emulator.HL--;
    }

    /// <summary>
    /// WZ is one below BC for the decrementing output sequence.
    /// </summary>
    private static void Step769(Z80StepEmulator emulator, ref ActionRequired actionRequired)
    {
        emulator.WZ = (ushort)(emulator.BC - 1);
    }
}
