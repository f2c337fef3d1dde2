/*
 * Carries out a block of Z80 opcodes, each as a static handler: XOR, OR and CP against registers
 * or (HL); conditional and plain RET, JP and CALL; POP and PUSH of BC and DE; immediate ADD, ADC
 * and SUB; OUT (n),A; and RST to 0x00, 0x08 and 0x10. Each handler works on register state held on
 * the emulator instance. For each memory or I/O cycle it sets emulator.address, and for writes
 * also emulator.data, then calls OnActionRequired on the bus handler; a byte that was read is
 * taken from emulator.data after the call. Stack-pointer and program-counter arithmetic is done in
 * ushort, so it wraps at 0xFFFF. Every handler ends by returning CompleteInstruction, and the
 * second argument it passes depends on the path taken.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80InstructionEmulator
{
	/// <summary>
	/// XOR of A with E. The result stays in A and F is rebuilt from scratch, so no earlier flag
	/// survives.
	/// </summary>
	private static int XOR_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A ^= emulator.E;
		// Keeps bits 7, 5 and 3 of the result (S and the two copy bits). Because flags starts from
		// only these bits, H, N and C end up clear.
		var flags = emulator.A & 0xA8;
		// PopCount counts the set bits, and the inverted low bit of that count is 1 for an even
		// count; shifted to bit 2 it becomes P/V as parity. Example: A=0x03 has two bits set, so
		// 0x04 is added.
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		// BitCast maps true to 1, which lands on Z at bit 6. Example: A=0x3C XOR E=0x3C gives 0,
		// so F = 0x04 | 0x40 = 0x44.
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		// The register-only logic handlers pass 0 here; the (HL) forms pass 3.
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// Same flag rules as XOR_E, with H as the operand.
	/// </summary>
	private static int XOR_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A ^= emulator.H;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// Same flag rules as XOR_E, with L as the operand.
	/// </summary>
	private static int XOR_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A ^= emulator.L;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// XOR of A with the byte in memory at HL.
	/// </summary>
	private static int XOR_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		// The address is set before the read request, and the fetched byte is picked up from data
		// only after OnActionRequired returns.
		emulator.address = emulator.HL;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		emulator.A ^= emulator.data;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 3);
	}

	/// <summary>
	/// XOR of A with itself is always 0, so A is cleared directly and F always ends as 0x44 (parity
	/// even and Z set).
	/// </summary>
	private static int XOR_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A = 0;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// OR follows the same flag rules as XOR: S, Z, bits 5 and 3 and parity come from the result,
	/// and H, N and C are cleared.
	/// </summary>
	private static int OR_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A |= emulator.B;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int OR_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A |= emulator.C;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int OR_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A |= emulator.D;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int OR_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A |= emulator.E;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int OR_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A |= emulator.H;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int OR_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.A |= emulator.L;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// OR of A with the byte in memory at HL, read the same way as in XOR_HL.
	/// </summary>
	private static int OR_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.HL;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		emulator.A |= emulator.data;
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 3);
	}

	/// <summary>
	/// A | A leaves A unchanged, so only F is recomputed from A's current value.
	/// </summary>
	private static int OR_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var flags = emulator.A & 0xA8;
		flags |= (~BitOperations.PopCount((uint)emulator.A) & 1) << 2;
		flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)flags;
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// Compare of A with B: the subtraction sets the flags but the result is never stored, so A
	/// keeps its value.
	/// </summary>
	private static int CP_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var accumulator = emulator.A;
		var operand = emulator.B;
		// The byte operands are promoted to int, so a borrow makes sum negative instead of
		// wrapping to a byte.
		var sum = accumulator - operand;
		// 0x02 is N, set because the operation is a subtraction.
		var z80Flags = 0x02;
		// Bits 5 and 3 come from the operand, not from the result as they do in SUB_n.
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		// An arithmetic shift of a negative sum keeps bit 0 set, so C reports a borrow. Example:
		// A=0x10, B=0x20 gives sum -16 (low byte 0xF0), so S=1 and C=1.
		z80Flags |= (sum >> 8) & 0x01;
		// Overflow is set when A and the operand differ in sign and the result's sign also differs
		// from A. The shift moves it from bit 7 to P/V at bit 2.
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		// Bit 4 of A^operand^result is the borrow out of bit 3, which gives H. In the example
		// above it is 0, so F = 0x02|0x20|0x80|0x01 = 0xA3.
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		// This tests the full int, which is 0 only when A equals the operand.
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int CP_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var accumulator = emulator.A;
		var operand = emulator.C;
		var sum = accumulator - operand;
		var z80Flags = 0x02;
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int CP_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var accumulator = emulator.A;
		var operand = emulator.D;
		var sum = accumulator - operand;
		var z80Flags = 0x02;
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int CP_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var accumulator = emulator.A;
		var operand = emulator.E;
		var sum = accumulator - operand;
		var z80Flags = 0x02;
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int CP_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var accumulator = emulator.A;
		var operand = emulator.H;
		var sum = accumulator - operand;
		var z80Flags = 0x02;
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 0);
	}

	private static int CP_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var accumulator = emulator.A;
		var operand = emulator.L;
		var sum = accumulator - operand;
		var z80Flags = 0x02;
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// Compare of A with the byte at HL. It uses the same flag rules as CP_B and passes 3 instead
	/// of 0.
	/// </summary>
	private static int CP_HL<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.HL;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var accumulator = emulator.A;
		var operand = emulator.data;
		var sum = accumulator - operand;
		var z80Flags = 0x02;
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 3);
	}

	/// <summary>
	/// The difference is always 0, so F is always 0x42 plus A's bits 5 and 3. C, H and P/V are
	/// always clear.
	/// </summary>
	private static int CP_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var accumulator = emulator.A;
		var operand = emulator.A;
		var sum = accumulator - operand;
		var z80Flags = 0x02;
		z80Flags |= operand & 0x28;
		z80Flags |= sum & 0x80;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(sum == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 0);
	}

	/// <summary>
	/// Return taken only when Z is clear. It pops a 16-bit address from the stack into PC.
	/// </summary>
	private static int RET_NZ<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		// Bit 6 is Z. When it is set, the handler ends at once with no bus access and passes 1
		// instead of 7.
		if ((emulator.F & 0x40) == 0x40)
		{
			return emulator.CompleteInstruction(false, 1);
		}

		// The low byte is read from SP and the high byte from SP+1. The ushort casts wrap, so
		// SP=0xFFFF reads 0xFFFF and then 0x0000 and leaves SP at 0x0001.
		emulator.address = emulator.SP;
		var adjustedStackPointer = (ushort)(emulator.SP + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedStackPointer;
		adjustedStackPointer++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		emulator.PC = (ushort)((dataHigh << 8) | dataLow);
		// SP is written only after both reads have been issued.
		emulator.SP = adjustedStackPointer;
		// W and Z receive the high and low bytes of the popped address.
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 7);
	}

	/// <summary>
	/// The low byte is read from SP and the high byte from SP+1, which mirrors the write order in
	/// PUSH_BC, so a PUSH_BC followed by POP_BC restores BC.
	/// </summary>
	private static int POP_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.SP;
		var sp = (ushort)(emulator.SP + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = sp;
		sp++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		emulator.SP = sp;
		emulator.BC = (ushort)((dataHigh << 8) | dataLow);
		return emulator.CompleteInstruction(false, 6);
	}

	/// <summary>
	/// Jump to a two-byte immediate address when Z is clear. Both operand bytes are always fetched,
	/// so PC moves past them even when the jump is not taken.
	/// </summary>
	private static int JP_NZ<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		// The target is little-endian: the byte at the lower address is the low byte.
		if ((emulator.F & 0x40) == 0)
		{
			adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		}

		emulator.PC = adjustedProgramCounter;
		// W and Z receive the operand whether or not the jump is taken.
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 6);
	}

	/// <summary>
	/// Unconditional jump. It uses the same operand fetch as JP_NZ, and the target always replaces
	/// PC.
	/// </summary>
	private static int JP<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		emulator.PC = adjustedProgramCounter;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 6);
	}

	/// <summary>
	/// Call a two-byte immediate address when Z is clear. The operand is fetched first in every
	/// case.
	/// </summary>
	private static int CALL_NZ_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		// When Z is set, only PC moves past the operand. Nothing is pushed, and the handler passes
		// 6 instead of 13.
		if ((emulator.F & 0x40) == 0x40)
		{
			emulator.PC = adjustedProgramCounter;
			emulator.W = dataHigh;
			emulator.Z = dataLow;
			return emulator.CompleteInstruction(false, 6);
		}

		// The return address pushed is the address just after the operand. Example: operand at
		// 0x1234 holding 0x00,0x80 and SP=0x8000 writes 0x12 at 0x7FFF and 0x36 at 0x7FFE, then
		// sets PC=0x8000 and SP=0x7FFE.
		var sp = (ushort)(emulator.SP - 1);
		emulator.address = sp;
		emulator.data = (byte)(adjustedProgramCounter >> 8);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		sp--;
		emulator.address = sp;
		// The low byte of the return address is copied into data before adjustedProgramCounter is
		// reused to hold the target. Moving the next line above this one would push the target's
		// low byte instead.
		emulator.data = (byte)adjustedProgramCounter;
		adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		emulator.PC = adjustedProgramCounter;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		emulator.SP = sp;
		return emulator.CompleteInstruction(false, 13);
	}

	/// <summary>
	/// B is written at SP-1 and C at SP-2, so the low byte ends at the lower address, where POP_BC
	/// reads it first. SP is updated after both writes.
	/// </summary>
	private static int PUSH_BC<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var sp = (ushort)(emulator.SP - 1);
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
	/// Adds the immediate byte at PC to A. The PC++ is a ushort increment that steps past the
	/// operand.
	/// </summary>
	private static int ADD_A_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		emulator.PC++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var accumulator = emulator.A;
		var operand = emulator.data;
		// Both operands are at most 0xFF, so sum can reach 0x1FE, and bit 8 becomes C.
		var sum = accumulator + operand;
		emulator.A = (byte)sum;
		// N stays clear for addition, and S and bits 5 and 3 come from the result.
		var z80Flags = sum & 0xA8;
		z80Flags |= (sum >> 8) & 0x01;
		// Overflow is set when the result's sign differs from both inputs. Example: A=0x7F, n=0x01
		// gives 0x80 with S, H and P/V set, so F=0x94.
		z80Flags |= ((sum ^ accumulator) & (sum ^ operand) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		// This tests the truncated byte, so 0x80+0x80 sets both Z and C.
		z80Flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 3);
	}

	/// <summary>
	/// Pushes PCH at SP-1 and PCL at SP-2, then sets PC and WZ to 0x00.
	/// </summary>
	private static int RST_0x00<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var sp = (ushort)(emulator.SP - 1);
		emulator.address = sp;
		emulator.data = emulator.PCH;
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		sp--;
		emulator.address = sp;
		emulator.data = emulator.PCL;
		// PC is changed only after PCL has been copied into data, so the second write still stores
		// the value read before PC was changed.
		emulator.PC = 0x00;
		emulator.WZ = 0x00;
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		emulator.SP = sp;
		return emulator.CompleteInstruction(false, 7);
	}

	/// <summary>
	/// Return taken only when Z is set; this is the inverse of RET_NZ's test, with the same pop
	/// order and wrapping.
	/// </summary>
	private static int RET_Z<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		if ((emulator.F & 0x40) == 0)
		{
			return emulator.CompleteInstruction(false, 1);
		}

		emulator.address = emulator.SP;
		var sp = (ushort)(emulator.SP + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = sp;
		sp++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		emulator.PC = (ushort)((dataHigh << 8) | dataLow);
		emulator.SP = sp;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 7);
	}

	/// <summary>
	/// Unconditional pop into PC. It passes 6, while the conditional returns pass 7 when taken.
	/// </summary>
	private static int RET<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.SP;
		var sp = (ushort)(emulator.SP + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = sp;
		sp++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		emulator.PC = (ushort)((dataHigh << 8) | dataLow);
		emulator.SP = sp;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 6);
	}

	/// <summary>
	/// Same as JP_NZ, but the jump is taken when Z is set.
	/// </summary>
	private static int JP_Z<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		if ((emulator.F & 0x40) == 0x40)
		{
			adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		}

		emulator.PC = adjustedProgramCounter;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 6);
	}

	/// <summary>
	/// Same as CALL_NZ_nn, but the call is made when Z is set and skipped when Z is clear.
	/// </summary>
	private static int CALL_Z_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		if ((emulator.F & 0x40) == 0)
		{
			emulator.PC = adjustedProgramCounter;
			emulator.W = dataHigh;
			emulator.Z = dataLow;
			return emulator.CompleteInstruction(false, 6);
		}

		var sp = (ushort)(emulator.SP - 1);
		emulator.address = sp;
		emulator.data = (byte)(adjustedProgramCounter >> 8);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		sp--;
		emulator.address = sp;
		emulator.data = (byte)adjustedProgramCounter;
		adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		emulator.PC = adjustedProgramCounter;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		emulator.SP = sp;
		return emulator.CompleteInstruction(false, 13);
	}

	/// <summary>
	/// Unconditional call: it fetches the operand, pushes the return address high byte first, and
	/// always passes 13.
	/// </summary>
	private static int CALL_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		var sp = (ushort)(emulator.SP - 1);
		emulator.address = sp;
		emulator.data = (byte)(adjustedProgramCounter >> 8);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		sp--;
		emulator.address = sp;
		emulator.data = (byte)adjustedProgramCounter;
		adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		emulator.PC = adjustedProgramCounter;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		emulator.SP = sp;
		return emulator.CompleteInstruction(false, 13);
	}

	/// <summary>
	/// Adds the immediate byte and the current carry to A.
	/// </summary>
	private static int ADC_A_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		emulator.PC++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var accumulator = emulator.A;
		var operand = emulator.data;
		// Bit 0 of F is C. Example: A=0xFF, n=0x00 and C=1 give sum 0x100, so A=0 and F=0x51 (Z, H
		// and C).
		var sum = accumulator + operand + (emulator.F & 0x01);
		emulator.A = (byte)sum;
		var z80Flags = sum & 0xA8;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((sum ^ accumulator) & (sum ^ operand) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		z80Flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 3);
	}

	/// <summary>
	/// Same push sequence as RST_0x00, with 0x08 as the new PC and WZ.
	/// </summary>
	private static int RST_0x08<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var sp = (ushort)(emulator.SP - 1);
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
	/// The condition tests bit 0 (C). When C is set, the return is skipped with no bus access.
	/// </summary>
	private static int RET_NC<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		if ((emulator.F & 0x01) == 0x01)
		{
			return emulator.CompleteInstruction(false, 1);
		}

		emulator.address = emulator.SP;
		var sp = (ushort)(emulator.SP + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = sp;
		sp++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		emulator.PC = (ushort)((dataHigh << 8) | dataLow);
		emulator.SP = sp;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 7);
	}

	/// <summary>
	/// Pops into DE with the same byte order and wrapping as POP_BC.
	/// </summary>
	private static int POP_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.SP;
		var sp = (ushort)(emulator.SP + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = sp;
		sp++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		emulator.SP = sp;
		emulator.DE = (ushort)((dataHigh << 8) | dataLow);
		return emulator.CompleteInstruction(false, 6);
	}

	/// <summary>
	/// Jumps when C is clear. The operand is fetched in every case, as in JP_NZ.
	/// </summary>
	private static int JP_NC<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		if ((emulator.F & 0x01) == 0)
		{
			adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		}

		emulator.PC = adjustedProgramCounter;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		return emulator.CompleteInstruction(false, 6);
	}

	/// <summary>
	/// Writes A to an I/O port chosen by the immediate byte.
	/// </summary>
	private static int OUT_n_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		emulator.PC++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var lowAddressBits = emulator.data;
		var accumulator = emulator.A;
		// The port address puts A in the high byte and the immediate n in the low byte, and A is
		// also the byte written.
		emulator.address = (ushort)((accumulator << 8) | lowAddressBits);
		emulator.data = emulator.A;
		handler.OnActionRequired(ActionRequired.IOWrite, emulator.address, emulator.data);

		// Z gets n+1 as a byte, so n=0xFF wraps to 0x00 with no carry into W.
		lowAddressBits++;
		emulator.W = accumulator;
		emulator.Z = lowAddressBits;
		return emulator.CompleteInstruction(false, 7);
	}

	/// <summary>
	/// Calls when C is clear. It follows the CALL_NZ_nn flow, with bit 0 as the test.
	/// </summary>
	private static int CALL_NC_nn<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		var adjustedProgramCounter = (ushort)(emulator.PC + 1);
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataLow = emulator.data;

		emulator.address = adjustedProgramCounter;
		adjustedProgramCounter++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var dataHigh = emulator.data;

		if ((emulator.F & 0x01) == 0x01)
		{
			emulator.PC = adjustedProgramCounter;
			emulator.W = dataHigh;
			emulator.Z = dataLow;
			return emulator.CompleteInstruction(false, 6);
		}

		var sp = (ushort)(emulator.SP - 1);
		emulator.address = sp;
		emulator.data = (byte)(adjustedProgramCounter >> 8);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		sp--;
		emulator.address = sp;
		emulator.data = (byte)adjustedProgramCounter;
		adjustedProgramCounter = (ushort)((dataHigh << 8) | dataLow);
		handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);

		emulator.PC = adjustedProgramCounter;
		emulator.W = dataHigh;
		emulator.Z = dataLow;
		emulator.SP = sp;
		return emulator.CompleteInstruction(false, 13);
	}

	/// <summary>
	/// D is written at SP-1 and E at SP-2, the layout POP_DE reads back.
	/// </summary>
	private static int PUSH_DE<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var sp = (ushort)(emulator.SP - 1);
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
	/// Subtracts the immediate byte from A and stores the result, unlike CP, which only sets flags.
	/// </summary>
	private static int SUB_n<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		emulator.address = emulator.PC;
		emulator.PC++;
		handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);

		var accumulator = emulator.A;
		var operand = emulator.data;
		var sum = accumulator - operand;
		emulator.A = (byte)sum;
		var z80Flags = 0x02;
		// Unlike CP, S and bits 5 and 3 come from the result.
		z80Flags |= sum & 0xA8;
		z80Flags |= (sum >> 8) & 0x01;
		z80Flags |= ((accumulator ^ operand) & (sum ^ accumulator) & 0x80) >> 5;
		z80Flags |= (accumulator ^ operand ^ sum) & 0x10;
		// Example: A=0x00, n=0x01 gives sum -1, so A=0xFF and F=0x02|0xA8|0x10|0x01 = 0xBB.
		z80Flags |= Unsafe.BitCast<bool, byte>(emulator.A == 0) << 6;
		emulator.F = (byte)z80Flags;
		return emulator.CompleteInstruction(true, 3);
	}

	/// <summary>
	/// Same push sequence as RST_0x00, with 0x10 as the new PC and WZ.
	/// </summary>
	private static int RST_0x10<THandler>(Z80InstructionEmulator emulator, ref THandler handler)
		where THandler : IZ80BusHandler, allows ref struct
	{
		var sp = (ushort)(emulator.SP - 1);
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
}
