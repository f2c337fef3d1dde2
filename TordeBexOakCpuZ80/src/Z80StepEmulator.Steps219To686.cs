/*
 * Carries out single steps of Z80 instructions: each static StepNNN method receives the emulator
 * and performs one small slice of work on its shared state. It moves registers between A–L, IX,
 * SP, PC and WZ, sets `address` and `data` for a memory transfer, or computes flags into F. A step
 * that finishes an instruction sets Q, then calls HandleInterrupts and, when that returns false,
 * resets `currentStep` to 0; a step that leaves `currentStep` alone lets the sequence continue.
 * Many steps also reset `opcodeStepTable` to `OpcodeStepTableNoPrefix`, or to
 * `OpcodeStepTableDDCB` in one case, to choose how the next opcode byte is decoded.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

/// <summary>
/// A Z80 CPU emulator based on the step table approach.
/// </summary>
public sealed partial class Z80StepEmulator
{
    
// -------------------------------------------------------------------------------- Step 219 --

private static void Step219(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Add with carry, kept as an int so bit 8 survives as the carry out. With A 0x7F, data 0x00
	// and carry set, sum is 0x80, which sets S, overflow and half carry but not carry. With A
	// 0xFF, data 0x01 and carry clear, sum is 0x100, so A becomes 0 and Z, C and H are set.
	var a = emulator.A;
	var l = emulator.data;
	var sum = a + l + (emulator.F & Z80FlagBit.C);

	emulator.A = (byte)sum;
	var fValue = sum & 0xA8;                        // Sign, 5 and 3.
	fValue |= sum >> 8 & Z80FlagBit.C;              // Carry.
	fValue |= ((sum ^ a) & (sum ^ l) & 0x80) >> 5;  // Overflow.
	fValue |= (a ^ l ^ sum) & Z80FlagBit.H;         // Half carry.
	fValue |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6; // Zero.

	emulator.F = (byte)fValue;
	// Q takes a copy of the new flags because this step changed F; steps that end an instruction
	// without changing flags store 0 in Q instead.
	emulator.Q = emulator.F;

	// Ending an instruction: if HandleInterrupts returns true it has taken over control, so the
	// step returns without touching `currentStep`; otherwise `currentStep` 0 starts the next
	// instruction.
	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 220 --

private static void Step220(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// SP is lowered before its use as the address, so each push writes one byte below the previous
	// top of the stack.
	emulator.SP--;
	emulator.address = emulator.SP;
	// PCL is copied into `data` before PC is overwritten on the next line; swapping the order
	// would push the low byte of 0x0008 instead of the return address.
	emulator.data = emulator.PCL;
	emulator.PC = 0x0008;
	// PC and WZ both get the same fixed target 0x0008, so WZ matches PC once the jump is taken.
	emulator.WZ = 0x0008;
}

// -------------------------------------------------------------------------------- Step 221 --

private static void Step221(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// PC moves to the target held in WZ only when carry is clear; when carry is set PC keeps
	// pointing past the operand and execution falls through.
	if ((emulator.F & Z80FlagBit.C) == 0)
	{
	    emulator.PC = emulator.WZ;
	}

	// No flags change here, so Q is cleared rather than copied from F.
	emulator.Q = 0;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 222 --

private static void Step222(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Z takes the byte just read and W takes A, so both halves are in place before the next step
	// uses WZ.
	emulator.Z = emulator.data;
	emulator.W = emulator.A;
}

// -------------------------------------------------------------------------------- Step 223 --

private static void Step223(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The write goes to WZ and stores A there; WZ itself is left unchanged by this step.
	emulator.address = emulator.WZ;
	emulator.data = emulator.A;
}

// -------------------------------------------------------------------------------- Step 224 --

private static void Step224(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Only Z is increased, not the whole WZ pair.
	emulator.Z++;
}

// -------------------------------------------------------------------------------- Step 225 --

private static void Step225(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Pre-decrement push of D: SP drops first and then becomes the write address for D.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.D;
}

// -------------------------------------------------------------------------------- Step 226 --

private static void Step226(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Pre-decrement push of E, the same pattern as the D push one SP below it.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.E;
}

// -------------------------------------------------------------------------------- Step 227 --

private static void Step227(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Same push-and-jump pattern as the 0x0008 step, with 0x0010 as the target; PCL is read before
	// PC changes.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.PCL;
	emulator.PC = 0x0010;
	emulator.WZ = 0x0010;
}

// -------------------------------------------------------------------------------- Step 229 --

private static void Step229(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The reverse of the carry-clear case: PC is taken from WZ only when carry is set.
	if ((emulator.F & Z80FlagBit.C) != 0)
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

// -------------------------------------------------------------------------------- Step 230 --

private static void Step230(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// A takes the byte that was read, and WZ advances by one; a WZ of 0xFFFF moves to 0x0000 only
	// if WZ is a 16-bit unsigned value.
	emulator.A = emulator.data;
	emulator.WZ++;
}

// -------------------------------------------------------------------------------- Step 231 --

private static void Step231(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Push of PCL followed by a jump to the fixed target 0x0018, which is written to both PC and
	// WZ.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.PCL;
	emulator.PC = 0x0018;
	emulator.WZ = 0x0018;
}

// -------------------------------------------------------------------------------- Step 232 --

private static void Step232(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// When P/V is set the instruction ends here with Q cleared; when it is clear `currentStep` is
	// left unchanged and the sequence keeps running.
	if ((emulator.F & Z80FlagBit.PV) == Z80FlagBit.PV)
	{
	    emulator.Q = 0;

	    if (HandleInterrupts(emulator, ref actionRequired))
	    {
	        return;
	    }

	    emulator.currentStep = 0;
	}
}

// -------------------------------------------------------------------------------- Step 233 --

private static void Step233(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// PC is loaded from WZ only when P/V is clear; otherwise execution continues after the operand
	// bytes.
	if ((emulator.F & Z80FlagBit.PV) == 0)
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

// -------------------------------------------------------------------------------- Step 234 --

private static void Step234(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Only `address` is set, to SP, and SP itself does not move.
	emulator.address = emulator.SP;
}

// -------------------------------------------------------------------------------- Step 235 --

private static void Step235(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The cast keeps the address 16-bit: with SP 0xFFFF, SP + 1 is 0x10000 as an int and becomes
	// 0x0000.
	emulator.address = (ushort)(emulator.SP + 1);
}

// -------------------------------------------------------------------------------- Step 236 --

private static void Step236(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// H is placed in `data` for a write; the address in use is the one that is already set.
	emulator.data = emulator.H;
}

// -------------------------------------------------------------------------------- Step 237 --

private static void Step237(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Sets SP as the address and L as the byte to write there, so L goes to the byte at SP without
	// moving SP.
	emulator.address = emulator.SP;
	emulator.data = emulator.L;
}

// -------------------------------------------------------------------------------- Step 238 --

private static void Step238(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// HL takes the value built up in WZ, and the instruction ends with Q cleared because F is not
	// touched.
	emulator.HL = emulator.WZ;
	emulator.Q = 0;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 239 --

private static void Step239(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Pre-decrement push of H, done first so that the byte pushed after it, L, ends up at the
	// lower address.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.H;
}

// -------------------------------------------------------------------------------- Step 240 --

private static void Step240(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Pre-decrement push of L into the slot just below the one H went into.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.L;
}

// -------------------------------------------------------------------------------- Step 241 --

private static void Step241(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Push of PCL followed by a jump to the fixed target 0x0020.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.PCL;
	emulator.PC = 0x0020;
	emulator.WZ = 0x0020;
}

// -------------------------------------------------------------------------------- Step 242 --

private static void Step242(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Mirror of the P/V-set check: the instruction ends here when P/V is clear and carries on when
	// it is set.
	if ((emulator.F & Z80FlagBit.PV) == 0)
	{
	    emulator.Q = 0;

	    if (HandleInterrupts(emulator, ref actionRequired))
	    {
	        return;
	    }

	    emulator.currentStep = 0;
	}
}

// -------------------------------------------------------------------------------- Step 244 --

private static void Step244(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// PC is loaded from WZ only when P/V is set.
	if ((emulator.F & Z80FlagBit.PV) == Z80FlagBit.PV)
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

// -------------------------------------------------------------------------------- Step 246 --

private static void Step246(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Push of PCL followed by a jump to the fixed target 0x0028.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.PCL;
	emulator.PC = 0x0028;
	emulator.WZ = 0x0028;
}

// -------------------------------------------------------------------------------- Step 247 --

private static void Step247(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// When S is set the instruction ends here with Q cleared; when S is clear the step sequence
	// continues.
	if ((emulator.F & Z80FlagBit.S) == Z80FlagBit.S)
	{
	    emulator.Q = 0;

	    if (HandleInterrupts(emulator, ref actionRequired))
	    {
	        return;
	    }

	    emulator.currentStep = 0;
	}
}

// -------------------------------------------------------------------------------- Step 248 --

private static void Step248(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// F is replaced as a whole by the byte read, so every flag takes its bit from that byte.
	emulator.F = emulator.data;
}

// -------------------------------------------------------------------------------- Step 249 --

private static void Step249(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// PC is loaded from WZ only when S is clear.
	if ((emulator.F & Z80FlagBit.S) == 0)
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

// -------------------------------------------------------------------------------- Step 251 --

private static void Step251(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// A is pushed first at the higher address, so F, pushed next, sits below it at the final SP.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.A;
}

// -------------------------------------------------------------------------------- Step 252 --

private static void Step252(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// F is stored exactly as it stands, with no masking, so every flag bit goes into the pushed
	// byte.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.F;
}

// -------------------------------------------------------------------------------- Step 253 --

private static void Step253(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Push of PCL followed by a jump to the fixed target 0x0030.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.PCL;
	emulator.PC = 0x0030;
	emulator.WZ = 0x0030;
}

// -------------------------------------------------------------------------------- Step 254 --

private static void Step254(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The instruction ends here when S is clear and continues when S is set.
	if ((emulator.F & Z80FlagBit.S) == 0)
	{
	    emulator.Q = 0;

	    if (HandleInterrupts(emulator, ref actionRequired))
	    {
	        return;
	    }

	    emulator.currentStep = 0;
	}
}

// -------------------------------------------------------------------------------- Step 255 --

private static void Step255(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// SP is loaded from HL in one go; the instruction does not end in this step.
	emulator.SP = emulator.HL;
}

// -------------------------------------------------------------------------------- Step 256 --

private static void Step256(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// PC is loaded from WZ only when S is set.
	if ((emulator.F & Z80FlagBit.S) != 0)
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

// -------------------------------------------------------------------------------- Step 257 --

private static void Step257(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Both interrupt flip-flops are set together, and Q is cleared because F is not changed.
	emulator.iff1 = true;
	emulator.iff2 = true;
	emulator.Q = 0;
	emulator.address = emulator.PC;
	emulator.PC++;
	// `currentStep` goes straight to 1 instead of calling HandleInterrupts, so no interrupt check
	// runs between this instruction and the next fetch. Because step 0 is skipped, this step
	// itself sets `address` from PC and advances PC.
	emulator.currentStep = 1;
}

// -------------------------------------------------------------------------------- Step 258 --

private static void Step258(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Push of PCL followed by a jump to the fixed target 0x0038.
	emulator.SP--;
	emulator.address = emulator.SP;
	emulator.data = emulator.PCL;
	emulator.PC = 0x0038;
	emulator.WZ = 0x0038;
}

// -------------------------------------------------------------------------------- Step 265 --

private static void Step265(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The decode table goes back to no prefix before the memory access at HL starts.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.HL;
}

// -------------------------------------------------------------------------------- Step 266 --

private static void Step266(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The original byte is kept in `c` so the carry can be taken from its bit 7 after `data` is
	// rotated.
	var c = emulator.data;
	// Rotates left with bit 7 wrapping into bit 0: 0x81 becomes 0x03 and carry is set.
	emulator.data = (byte)(emulator.data << 1 | emulator.data >> 7);
	
	var f = emulator.data & 0xA8;                           // Sign, 5 and 3.
	f |= c >> 7 & Z80FlagBit.C;                             // Carry.
	// The parity bit is set for an even number of one bits: 0x03 has two, so ~2 & 1 is 1 and
	// shifting it left by 2 sets the P/V bit. H and N are never ORed in, so they end up clear.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 274 --

private static void Step274(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	var c = emulator.data;
	// Rotates right with bit 0 wrapping into bit 7: 0x01 becomes 0x80, which sets both carry and
	// S.
	emulator.data = (byte)(emulator.data >> 1 | emulator.data << 7);
	
	var f = c & Z80FlagBit.C;                               // Carry.
	f |= emulator.data & 0xA8;                              // Sign, 5 and 3.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 282 --

private static void Step282(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	var c = emulator.data;
	// Rotates left through the carry: the old carry flag goes into bit 0, and bit 7 of the
	// original byte becomes the new carry. With 0x80 and carry clear the result is 0x00, which
	// sets Z, C and P/V.
	emulator.data = (byte)(emulator.data << 1 | emulator.F & Z80FlagBit.C);

	var f = emulator.data & 0xA8;                           // Sign, 5 and 3.
	f |= c >> 7 & Z80FlagBit.C;                             // Carry.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 290 --

private static void Step290(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	var c = emulator.data;
	// Rotates right through the carry: the old carry goes into bit 7. With 0x01 and carry set the
	// result is 0x80, and carry stays set because it comes from bit 0 of the original.
	emulator.data = (byte)(emulator.data >> 1 | (emulator.F & Z80FlagBit.C) << 7);
	
	var f = c & Z80FlagBit.C;                               // Carry.
	f |= emulator.data & 0xA8;                              // Sign, 5 and 3.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 298 --

private static void Step298(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	var c = emulator.data;
	// The compound shift truncates back to a byte, so 0x80 becomes 0x00, and the lost bit 7 shows
	// up as carry through `c`.
	emulator.data <<= 1;

	var f = emulator.data & 0xA8;                           // Sign, 5 and 3.
	f |= c >> 7 & Z80FlagBit.C;                             // Carry.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 306 --

private static void Step306(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	var c = emulator.data;
	// An arithmetic shift right that keeps bit 7: 0x81 becomes 0xC0, carry is set and S stays set.
	emulator.data = (byte)(emulator.data >> 1 | emulator.data & 0x80);
	
	var f = c & Z80FlagBit.C;                               // Carry.
	f |= emulator.data & 0xA8;                              // Sign, 5 and 3.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 314 --

private static void Step314(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	var c = emulator.data;
	// Shifts left and forces bit 0 to 1, so the result is never zero: 0x80 becomes 0x01 with carry
	// set.
	emulator.data = (byte)(emulator.data << 1 | 0b1);
	
	var f = emulator.data & 0xA8;                           // Sign, 5 and 3.
	f |= c >> 7 & Z80FlagBit.C;                             // Carry.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 322 --

private static void Step322(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	var c = emulator.data;
	// A logical shift right; the mask makes sure bit 7 is clear. 0x01 becomes 0x00, which sets
	// both carry and Z.
	emulator.data = (byte)(emulator.data >> 1 & 0b01111111);
	
	var f = c & Z80FlagBit.C;                               // Carry.
	f |= emulator.data & 0xA8;                              // Sign, 5 and 3.
	f |= (~BitOperations.PopCount(emulator.data) & 1) << 2; // Parity / Overflow.
	f |= Unsafe.BitCast<bool, byte>(emulator.data == 0) << 6; // Zero.
	emulator.F = (byte)f;
}

// -------------------------------------------------------------------------------- Step 330 --

private static void Step330(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Bit tests take bits 5 and 3 of F from W rather than from the tested byte. N is never ORed
	// in, so it ends up clear, and H is always set.
	var bit = emulator.data & 1;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	// `bit` is at most 1 here, so ANDing it with the S mask always gives 0 and S stays clear for
	// this bit.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	// P/V and Z both come from the same test, so they are always equal after a bit test: bit clear
	// sets both, bit set clears both.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 338 --

private static void Step338(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Tests bit 1 with the same flag rules; here too S cannot be set, because bit 1 never overlaps
	// the S mask.
	var bit = emulator.data & 0b00000010;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 346 --

private static void Step346(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Tests bit 2; the result only decides Z and P/V, and carry is kept from the old F.
	var bit = emulator.data & 0b00000100;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 354 --

private static void Step354(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Tests bit 3; even though this is the 3 position, bit 3 of F still comes from W and not from
	// `data`.
	var bit = emulator.data & 0b00001000;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 362 --

private static void Step362(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Tests bit 4 with the same fixed H and the carry kept from the old F.
	var bit = emulator.data & 0b00010000;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 370 --

private static void Step370(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Tests bit 5; bit 5 of F still comes from W, whatever the tested byte holds.
	var bit = emulator.data & 0b00100000;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 378 --

private static void Step378(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Tests bit 6; only Z and P/V depend on the result.
	var bit = emulator.data & 0b01000000;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 386 --

private static void Step386(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Tests bit 7, the only case where `bit` overlaps the S mask: with data 0x80, S is set and Z
	// and P/V are clear; with data 0x00, S is clear and Z and P/V are set.
	var bit = emulator.data & 0b10000000;
	int fValue = Z80FlagBit.H;                                // Half carry.
	fValue |= emulator.W & (Z80FlagBit.Y | Z80FlagBit.X);    // 5 and 3 from WZ.
	fValue |= bit & Z80FlagBit.S;                             // Sign (only if bit 7 is tested).
	fValue |= emulator.F & Z80FlagBit.C;                      // Preserve carry.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 2;      // P/V set if bit is 0.
	fValue |= Unsafe.BitCast<bool, byte>(bit == 0) << 6;      // Zero.

	emulator.F = (byte)fValue;
	emulator.Q = emulator.F;

	if (HandleInterrupts(emulator, ref actionRequired))
	{
	    return;
	}

	emulator.currentStep = 0;
}

// -------------------------------------------------------------------------------- Step 394 --

private static void Step394(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and sets HL as the address for the access that follows.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.HL;
}

// -------------------------------------------------------------------------------- Step 395 --

private static void Step395(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The reset steps clear a single bit of `data` and leave F untouched; here bit 0 goes, so 0xFF
	// becomes 0xFE.
	emulator.data &= 0b11111110;
}

// -------------------------------------------------------------------------------- Step 403 --

private static void Step403(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Clears bit 1 only: 0xFF becomes 0xFD.
	emulator.data &= 0b11111101;
}

// -------------------------------------------------------------------------------- Step 411 --

private static void Step411(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data &= 0b11111011;
}

// -------------------------------------------------------------------------------- Step 419 --

private static void Step419(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data &= 0b11110111;
}

// -------------------------------------------------------------------------------- Step 427 --

private static void Step427(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data &= 0b11101111;
}

// -------------------------------------------------------------------------------- Step 435 --

private static void Step435(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data &= 0b11011111;
}

// -------------------------------------------------------------------------------- Step 443 --

private static void Step443(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data &= 0b10111111;
}

// -------------------------------------------------------------------------------- Step 451 --

private static void Step451(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Clears bit 7 only: 0xFF becomes 0x7F, which keeps `data` in the range 0x00–0x7F.
	emulator.data &= 0b01111111;
}

// -------------------------------------------------------------------------------- Step 459 --

private static void Step459(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Sets bit 0, using the carry flag constant as the mask; F itself is not read or changed.
	emulator.data |= Z80FlagBit.C;
}

// -------------------------------------------------------------------------------- Step 467 --

private static void Step467(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The set steps OR in a single bit and leave F alone: here 0x00 becomes 0x02.
	emulator.data |= 0b00000010;
}

// -------------------------------------------------------------------------------- Step 475 --

private static void Step475(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data |= 0b00000100;
}

// -------------------------------------------------------------------------------- Step 483 --

private static void Step483(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data |= 0b00001000;
}

// -------------------------------------------------------------------------------- Step 491 --

private static void Step491(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data |= 0b00010000;
}

// -------------------------------------------------------------------------------- Step 499 --

private static void Step499(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data |= 0b00100000;
}

// -------------------------------------------------------------------------------- Step 507 --

private static void Step507(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.data |= 0b01000000;
}

// -------------------------------------------------------------------------------- Step 515 --

private static void Step515(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Sets bit 7: 0x00 becomes 0x80.
	emulator.data |= 0b10000000;
}

// -------------------------------------------------------------------------------- Step 518 --

private static void Step518(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and sets up a read at PC, moving PC one byte ahead.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.PC;
    emulator.PC++;
}

// -------------------------------------------------------------------------------- Step 519 --

private static void Step519(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// A is written to the address in BC. Z gets C plus 1 truncated to a byte, so C 0xFF gives Z
	// 0x00 with nothing carried anywhere, and W takes A.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.BC;
    emulator.data = emulator.A;
    emulator.Z = (byte)(emulator.C + 1);
    emulator.W = emulator.A;
}

// -------------------------------------------------------------------------------- Step 520 --

private static void Step520(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and increases BC; F is not changed.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.BC++;
}

// -------------------------------------------------------------------------------- Step 525 --

private static void Step525(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// 16-bit add of BC into IX, done in int so that bit 16 holds the carry out.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    var l = emulator.IX;
    var r = emulator.BC;
    var add = l + r;
    var h = add >> 8;
    emulator.IX = (ushort)add;
    // WZ takes the value IX had before the add, plus one.
    emulator.WZ = (ushort)(l + 1);

    // Bits 5 and 3 come from the high byte of the result. N is never ORed in, so it is cleared,
    // while S, Z and P/V are kept from the old F.
    var fValue = h & 0x28;                                   // 5 and 3.
    fValue |= emulator.F & (Z80FlagBit.PV | Z80FlagBit.Z | Z80FlagBit.S); // Preserve PV, Z, S.
    // Carry comes from bit 16: IX 0xFFFF plus BC 0x0001 gives 0x10000, so IX becomes 0x0000 and C
    // is set.
    fValue |= add >> 16 & Z80FlagBit.C;                      // Carry.
    // Half carry is the carry into bit 12: IX 0x0FFF plus BC 0x0001 gives 0x1000, the XOR of the
    // three values is 0x1FFE, masking with 0x1000 leaves 0x1000, and shifting right by 8 gives
    // 0x10, the H bit.
    fValue |= ((l ^ add ^ r) & 0x1000) >> 8;                 // Half carry.
    emulator.F = (byte)fValue;
}

// -------------------------------------------------------------------------------- Step 526 --

private static void Step526(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and sets BC as the address to read from.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.BC;
}

// -------------------------------------------------------------------------------- Step 527 --

private static void Step527(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and decreases BC, leaving F unchanged.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.BC--;
}

// -------------------------------------------------------------------------------- Step 531 --

private static void Step531(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Only the decode table is reset; this step does no other work.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
}

// -------------------------------------------------------------------------------- Step 532 --

private static void Step532(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Works like the BC store step but with DE: E 0xFF gives Z 0x00.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.DE;
    emulator.data = emulator.A;
    emulator.Z = (byte)(emulator.E + 1);
    emulator.W = emulator.A;
}

// -------------------------------------------------------------------------------- Step 533 --

private static void Step533(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and increases DE; F is not changed.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.DE++;
}

// -------------------------------------------------------------------------------- Step 537 --

private static void Step537(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Adds DE into IX with the same flag rules as the BC add.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    var l = emulator.IX;
    var r = emulator.DE;
    var add = l + r;
    var h = add >> 8;
    emulator.IX = (ushort)add;
    emulator.WZ = (ushort)(l + 1);

    var fValue = h & 0x28;                                   // 5 and 3.
    fValue |= emulator.F & (Z80FlagBit.PV | Z80FlagBit.Z | Z80FlagBit.S); // Preserve PV, Z, S.
    fValue |= add >> 16 & Z80FlagBit.C;                      // Carry.
    fValue |= ((l ^ add ^ r) & 0x1000) >> 8;                 // Half carry.
    emulator.F = (byte)fValue;
}

// -------------------------------------------------------------------------------- Step 538 --

private static void Step538(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and sets DE as the address to read from.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.DE;
}

// -------------------------------------------------------------------------------- Step 539 --

private static void Step539(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and decreases DE; F is not changed.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.DE--;
}

// -------------------------------------------------------------------------------- Step 543 --

private static void Step543(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The low and high halves of IX are filled one byte at a time from successive reads.
	emulator.IXL = emulator.data;
}

// -------------------------------------------------------------------------------- Step 544 --

private static void Step544(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.IXH = emulator.data;
}

// -------------------------------------------------------------------------------- Step 545 --

private static void Step545(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The low byte of IX goes to WZ and WZ then moves up one, so the next step writes the high
	// byte at the following address.
	emulator.address = emulator.WZ;
    emulator.data = emulator.IXL;
    emulator.WZ++;
}

// -------------------------------------------------------------------------------- Step 546 --

private static void Step546(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The high byte of IX goes to the address WZ already points at; WZ is not changed this time.
	emulator.address = emulator.WZ;
    emulator.data = emulator.IXH;
}

// -------------------------------------------------------------------------------- Step 547 --

private static void Step547(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and increases IX; F is not changed.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.IX++;
}

// -------------------------------------------------------------------------------- Step 551 --

private static void Step551(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Adds IX to itself: IX 0x8000 gives 0x10000, so IX becomes 0x0000 with carry set.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    var l = emulator.IX;
    var r = emulator.IX;
    var add = l + r;
    var h = add >> 8;
    emulator.IX = (ushort)add;
    emulator.WZ = (ushort)(l + 1);

    var fValue = h & 0x28;                                   // 5 and 3.
    fValue |= emulator.F & (Z80FlagBit.PV | Z80FlagBit.Z | Z80FlagBit.S); // Preserve PV, Z, S.
    fValue |= add >> 16 & Z80FlagBit.C;                      // Carry.
    fValue |= ((l ^ add ^ r) & 0x1000) >> 8;                 // Half carry.
    emulator.F = (byte)fValue;
}

// -------------------------------------------------------------------------------- Step 552 --

private static void Step552(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and decreases IX; F is not changed.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.IX--;
}

// -------------------------------------------------------------------------------- Step 556 --

private static void Step556(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and increases SP; F is not changed.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.SP++;
}

// -------------------------------------------------------------------------------- Step 557 --

private static void Step557(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and sets up a read at PC, moving PC one byte ahead.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.address = emulator.PC;
    emulator.PC++;
}

// -------------------------------------------------------------------------------- Step 558 --

private static void Step558(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The displacement byte is kept in `latch` so that later reads, which overwrite `data`, do not
	// lose it.
	emulator.latch = emulator.data;
}

// -------------------------------------------------------------------------------- Step 559 --

private static void Step559(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The byte is treated as a signed offset from −128 to 127: IX 0x1000 with data 0xFE gives −2
	// and WZ 0x0FFE, while IX 0x0000 with data 0xFF wraps to 0xFFFF.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
}

// -------------------------------------------------------------------------------- Step 560 --

private static void Step560(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Saves the displacement in `latch`, the same way as the earlier latch step.
	emulator.latch = emulator.data;
}

// -------------------------------------------------------------------------------- Step 561 --

private static void Step561(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Uses the saved `latch` rather than `data`, so the offset is still correct after other bytes
	// have been read in the meantime.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
    emulator.address = emulator.WZ;
}

// -------------------------------------------------------------------------------- Step 563 --

private static void Step563(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Adds SP into IX with the same flag rules as the other IX adds.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    var l = emulator.IX;
    var r = emulator.SP;
    var add = l + r;
    var h = add >> 8;
    emulator.IX = (ushort)add;
    emulator.WZ = (ushort)(l + 1);

    var fValue = h & 0x28;                                   // 5 and 3.
    fValue |= emulator.F & (Z80FlagBit.PV | Z80FlagBit.Z | Z80FlagBit.S); // Preserve PV, Z, S.
    fValue |= add >> 16 & Z80FlagBit.C;                      // Carry.
    fValue |= ((l ^ add ^ r) & 0x1000) >> 8;                 // Half carry.
    emulator.F = (byte)fValue;
}

// -------------------------------------------------------------------------------- Step 564 --

private static void Step564(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Resets the decode table and decreases SP; F is not changed.
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    emulator.SP--;
}

// -------------------------------------------------------------------------------- Step 574 --

private static void Step574(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// Builds the indexed address from IX plus the signed byte in `data` and stores it in both WZ
	// and `address`.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
}

// -------------------------------------------------------------------------------- Step 611 --

private static void Step611(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// WZ has to be computed from `data` before `data` is overwritten with B; swapping the lines
	// would use B as the offset.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
    emulator.data = emulator.B;
}

// -------------------------------------------------------------------------------- Step 612 --

private static void Step612(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The same order rule applies: the offset is read from `data` before C replaces it.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
    emulator.data = emulator.C;
}

// -------------------------------------------------------------------------------- Step 613 --

private static void Step613(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The offset is read from `data` before D replaces it.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
    emulator.data = emulator.D;
}

// -------------------------------------------------------------------------------- Step 614 --

private static void Step614(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The offset is read from `data` before E replaces it.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
    emulator.data = emulator.E;
}

// -------------------------------------------------------------------------------- Step 615 --

private static void Step615(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The offset is read from `data` before H replaces it.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
    emulator.data = emulator.H;
}

// -------------------------------------------------------------------------------- Step 616 --

private static void Step616(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The offset is read from `data` before L replaces it.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
    emulator.data = emulator.L;
}

// -------------------------------------------------------------------------------- Step 618 --

private static void Step618(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// The offset is read from `data` before A replaces it.
	emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.data);
    emulator.address = emulator.WZ;
    emulator.data = emulator.A;
}

// -------------------------------------------------------------------------------- Step 632 --

private static void Step632(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	// An add without carry in, with the same flag formulas as the add-with-carry step, but it does
	// not set Q or end the instruction.
	var a = emulator.A;
	var l = emulator.data;
	var sum = a + l;

	emulator.A = (byte)sum;
	var fValue = sum & 0xA8;                        // Sign, 5 and 3.
	fValue |= sum >> 8 & Z80FlagBit.C;              // Carry.
	// 0x80 plus 0x80 gives 0x100: A becomes 0x00, Z and C are set, and the overflow term (0x180 &
	// 0x180 & 0x80) >> 5 gives 0x04, the P/V bit.
	fValue |= ((sum ^ a) & (sum ^ l) & 0x80) >> 5;  // Overflow.
	fValue |= (a ^ l ^ sum) & Z80FlagBit.H;         // Half carry.
	fValue |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6; // Zero.

	emulator.F = (byte)fValue;
}

// -------------------------------------------------------------------------------- Step 683 --

private static void Step683(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    // The decode table is always reset; the instruction then ends here only when Z is set, and
    // continues otherwise.
    if ((emulator.F & Z80FlagBit.Z) == Z80FlagBit.Z)
    {
        emulator.Q = 0;

        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }
}

// -------------------------------------------------------------------------------- Step 684 --

private static void Step684(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    // Pop pattern: SP is the read address and is then raised by one, the opposite order to the
    // pushes, which lower SP before writing.
    emulator.address = emulator.SP;
    emulator.SP++;
}

// -------------------------------------------------------------------------------- Step 685 --

private static void Step685(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    // Ends the instruction only when Z is clear; when Z is set the sequence continues.
    if ((emulator.F & Z80FlagBit.Z) == 0)
    {
        emulator.Q = 0;

        if (HandleInterrupts(emulator, ref actionRequired))
        {
            return;
        }

        emulator.currentStep = 0;
    }
}

// -------------------------------------------------------------------------------- Step 686 --

private static void Step686(Z80StepEmulator emulator, ref ActionRequired actionRequired) {
	emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
    // The table ends up as `OpcodeStepTableDDCB`, and the next byte is read from PC, which moves
    // one byte ahead.
    emulator.opcodeStepTable = OpcodeStepTableDDCB;
    emulator.address = emulator.PC;
    emulator.PC++;
}


}
