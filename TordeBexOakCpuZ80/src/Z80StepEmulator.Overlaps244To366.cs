/*
 * Single-step handlers that each do one small register operation on a Z80StepEmulator and then set
 * its opcodeStepTable back to OpcodeStepTableNoPrefix. Most of them clear or set one fixed bit of
 * B, C, D, E, H, L or A with an AND or OR mask, leave F untouched and zero Q. Others increment or
 * decrement B, C, D, E or IXH, or rotate or shift A by one bit; these rebuild F bit by bit from
 * the new value and the old F, then copy F into Q. Overlap351 only resets the table and Q, and
 * Overlap355 swaps AF with Shadow_AF. Each handler is static, takes the emulator as its only
 * argument and touches no memory, so the only ordering that matters is the order of statements
 * inside each one.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakCpu.Z80;

public sealed partial class Z80StepEmulator
{
    private static void Overlap244(Z80StepEmulator emulator)
    {
        // Every handler in this file starts by putting the table back to OpcodeStepTableNoPrefix,
        // so whichever table was selected when this step ran, the next lookup goes through the
        // no-prefix table.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // 254 is 0b11111110, every bit but bit 0, so only bit 0 of L is cleared and the other
        // seven bits keep their values; for example L = 0x37 becomes 0x36, and L = 0x36 stays
        // 0x36.
        emulator.L &= 254;
        // The bit-clear and bit-set handlers never write F, so every flag bit survives them; only
        // Q is forced to zero.
        emulator.Q = 0;
    }

    private static void Overlap245(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 254;
        emulator.Q = 0;
    }

    private static void Overlap246(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Mask 253 is 0b11111101, which clears bit 1 alone. From here the same register order B,
        // C, D, E, H, L, A repeats for each bit number, with one handler per register.
        emulator.B &= 253;
        emulator.Q = 0;
    }

    private static void Overlap247(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 253;
        emulator.Q = 0;
    }

    private static void Overlap248(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 253;
        emulator.Q = 0;
    }

    private static void Overlap249(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 253;
        emulator.Q = 0;
    }

    private static void Overlap250(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 253;
        emulator.Q = 0;
    }

    private static void Overlap251(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 253;
        emulator.Q = 0;
    }

    private static void Overlap252(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 253;
        emulator.Q = 0;
    }

    private static void Overlap253(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Mask 251 is 0b11111011 and clears only bit 2; for example B = 0x0F becomes 0x0B.
        emulator.B &= 251;
        emulator.Q = 0;
    }

    private static void Overlap254(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 251;
        emulator.Q = 0;
    }

    private static void Overlap255(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 251;
        emulator.Q = 0;
    }

    private static void Overlap256(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 251;
        emulator.Q = 0;
    }

    private static void Overlap257(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 251;
        emulator.Q = 0;
    }

    private static void Overlap258(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 251;
        emulator.Q = 0;
    }

    private static void Overlap259(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 251;
        emulator.Q = 0;
    }

    private static void Overlap260(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Mask 247 is 0b11110111 and clears only bit 3, again running through B, C, D, E, H, L, A.
        emulator.B &= 247;
        emulator.Q = 0;
    }

    private static void Overlap261(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 247;
        emulator.Q = 0;
    }

    private static void Overlap262(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 247;
        emulator.Q = 0;
    }

    private static void Overlap263(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 247;
        emulator.Q = 0;
    }

    private static void Overlap264(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 247;
        emulator.Q = 0;
    }

    private static void Overlap265(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 247;
        emulator.Q = 0;
    }

    private static void Overlap266(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 247;
        emulator.Q = 0;
    }

    private static void Overlap267(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Mask 239 is 0b11101111 and clears only bit 4; for example B = 0xFF becomes 0xEF.
        emulator.B &= 239;
        emulator.Q = 0;
    }

    private static void Overlap268(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 239;
        emulator.Q = 0;
    }

    private static void Overlap269(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 239;
        emulator.Q = 0;
    }

    private static void Overlap270(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 239;
        emulator.Q = 0;
    }

    private static void Overlap271(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 239;
        emulator.Q = 0;
    }

    private static void Overlap272(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 239;
        emulator.Q = 0;
    }

    private static void Overlap273(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 239;
        emulator.Q = 0;
    }

    private static void Overlap274(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Mask 223 is 0b11011111 and clears only bit 5.
        emulator.B &= 223;
        emulator.Q = 0;
    }

    private static void Overlap275(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 223;
        emulator.Q = 0;
    }

    private static void Overlap276(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 223;
        emulator.Q = 0;
    }

    private static void Overlap277(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 223;
        emulator.Q = 0;
    }

    private static void Overlap278(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 223;
        emulator.Q = 0;
    }

    private static void Overlap279(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 223;
        emulator.Q = 0;
    }

    private static void Overlap280(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 223;
        emulator.Q = 0;
    }

    private static void Overlap281(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Mask 191 is 0b10111111 and clears only bit 6; for example B = 0x40 becomes 0x00.
        emulator.B &= 191;
        emulator.Q = 0;
    }

    private static void Overlap282(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 191;
        emulator.Q = 0;
    }

    private static void Overlap283(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 191;
        emulator.Q = 0;
    }

    private static void Overlap284(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 191;
        emulator.Q = 0;
    }

    private static void Overlap285(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 191;
        emulator.Q = 0;
    }

    private static void Overlap286(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 191;
        emulator.Q = 0;
    }

    private static void Overlap287(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 191;
        emulator.Q = 0;
    }

    private static void Overlap288(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Mask 127 is 0b01111111 and clears only the top bit, bit 7; for example B = 0xFF becomes
        // 0x7F. This ends the bit-clear run.
        emulator.B &= 127;
        emulator.Q = 0;
    }

    private static void Overlap289(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C &= 127;
        emulator.Q = 0;
    }

    private static void Overlap290(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D &= 127;
        emulator.Q = 0;
    }

    private static void Overlap291(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E &= 127;
        emulator.Q = 0;
    }

    private static void Overlap292(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H &= 127;
        emulator.Q = 0;
    }

    private static void Overlap293(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L &= 127;
        emulator.Q = 0;
    }

    private static void Overlap294(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A &= 127;
        emulator.Q = 0;
    }

    private static void Overlap295(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The bit-set run starts here: OR with 1 sets bit 0 and leaves the rest alone, so a second
        // call changes nothing. The masks that follow double each time (1, 2, 4, ... 128), with
        // the same register order B, C, D, E, H, L, A for each bit.
        emulator.B |= 1;
        emulator.Q = 0;
    }

    private static void Overlap296(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 1;
        emulator.Q = 0;
    }

    private static void Overlap297(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 1;
        emulator.Q = 0;
    }

    private static void Overlap298(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 1;
        emulator.Q = 0;
    }

    private static void Overlap299(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 1;
        emulator.Q = 0;
    }

    private static void Overlap300(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 1;
        emulator.Q = 0;
    }

    private static void Overlap301(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 1;
        emulator.Q = 0;
    }

    private static void Overlap302(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR with 2 sets bit 1 only; for example B = 0x00 becomes 0x02.
        emulator.B |= 2;
        emulator.Q = 0;
    }

    private static void Overlap303(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 2;
        emulator.Q = 0;
    }

    private static void Overlap304(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 2;
        emulator.Q = 0;
    }

    private static void Overlap305(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 2;
        emulator.Q = 0;
    }

    private static void Overlap306(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 2;
        emulator.Q = 0;
    }

    private static void Overlap307(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 2;
        emulator.Q = 0;
    }

    private static void Overlap308(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 2;
        emulator.Q = 0;
    }

    private static void Overlap309(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR with 4 sets bit 2 only.
        emulator.B |= 4;
        emulator.Q = 0;
    }

    private static void Overlap310(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 4;
        emulator.Q = 0;
    }

    private static void Overlap311(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 4;
        emulator.Q = 0;
    }

    private static void Overlap312(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 4;
        emulator.Q = 0;
    }

    private static void Overlap313(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 4;
        emulator.Q = 0;
    }

    private static void Overlap314(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 4;
        emulator.Q = 0;
    }

    private static void Overlap315(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 4;
        emulator.Q = 0;
    }

    private static void Overlap316(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR with 8 sets bit 3 only.
        emulator.B |= 8;
        emulator.Q = 0;
    }

    private static void Overlap317(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 8;
        emulator.Q = 0;
    }

    private static void Overlap318(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 8;
        emulator.Q = 0;
    }

    private static void Overlap319(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 8;
        emulator.Q = 0;
    }

    private static void Overlap320(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 8;
        emulator.Q = 0;
    }

    private static void Overlap321(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 8;
        emulator.Q = 0;
    }

    private static void Overlap322(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 8;
        emulator.Q = 0;
    }

    private static void Overlap323(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR with 16 sets bit 4 only; for example B = 0x0F becomes 0x1F.
        emulator.B |= 16;
        emulator.Q = 0;
    }

    private static void Overlap324(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 16;
        emulator.Q = 0;
    }

    private static void Overlap325(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 16;
        emulator.Q = 0;
    }

    private static void Overlap326(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 16;
        emulator.Q = 0;
    }

    private static void Overlap327(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 16;
        emulator.Q = 0;
    }

    private static void Overlap328(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 16;
        emulator.Q = 0;
    }

    private static void Overlap329(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 16;
        emulator.Q = 0;
    }

    private static void Overlap330(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR with 32 sets bit 5 only.
        emulator.B |= 32;
        emulator.Q = 0;
    }

    private static void Overlap331(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 32;
        emulator.Q = 0;
    }

    private static void Overlap332(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 32;
        emulator.Q = 0;
    }

    private static void Overlap333(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 32;
        emulator.Q = 0;
    }

    private static void Overlap334(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 32;
        emulator.Q = 0;
    }

    private static void Overlap335(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 32;
        emulator.Q = 0;
    }

    private static void Overlap336(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 32;
        emulator.Q = 0;
    }

    private static void Overlap337(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR with 64 sets bit 6 only.
        emulator.B |= 64;
        emulator.Q = 0;
    }

    private static void Overlap338(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 64;
        emulator.Q = 0;
    }

    private static void Overlap339(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 64;
        emulator.Q = 0;
    }

    private static void Overlap340(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 64;
        emulator.Q = 0;
    }

    private static void Overlap341(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 64;
        emulator.Q = 0;
    }

    private static void Overlap342(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 64;
        emulator.Q = 0;
    }

    private static void Overlap343(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 64;
        emulator.Q = 0;
    }

    private static void Overlap344(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // OR with 128 sets bit 7 only; for example B = 0x01 becomes 0x81. The last handler of this
        // run is Overlap350, for A.
        emulator.B |= 128;
        emulator.Q = 0;
    }

    private static void Overlap345(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C |= 128;
        emulator.Q = 0;
    }

    private static void Overlap346(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D |= 128;
        emulator.Q = 0;
    }

    private static void Overlap347(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E |= 128;
        emulator.Q = 0;
    }

    private static void Overlap348(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.H |= 128;
        emulator.Q = 0;
    }

    private static void Overlap349(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.L |= 128;
        emulator.Q = 0;
    }

    private static void Overlap350(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.A |= 128;
        emulator.Q = 0;
    }

    private static void Overlap351(Z80StepEmulator emulator)
    {
        // This handler changes no register and no bit of F; its whole effect is the table reset
        // and zeroing Q.
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.Q = 0;
    }

    private static void Overlap352(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The increment must come first, because every flag bit below is derived from the new
        // value of B, not the old one.
        emulator.B++;
        // 40 is 0b00101000, so bits 3 and 5 of F are copied straight from the same bits of the
        // result.
        int flags = emulator.B & 40;
        // Bit 0 of the old F is carried over unchanged, because incrementing never computes a new
        // value for it; the result is ORed into flags before F is overwritten.
        flags |= emulator.F & 1;
        // Bit 2 is set only when the result is exactly 128, the case where 127 (0x7F) rolled over
        // to 0x80; for example B = 0x7F gives 0x80 and sets bit 2.
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 128) << 2;
        // Bit 4 is set when the low four bits of the result are 0, meaning the low nibble
        // overflowed; for example 0x0F + 1 = 0x10 sets it, while 0x10 + 1 = 0x11 does not.
        flags |= Unsafe.BitCast<bool, byte>((emulator.B & 15) == 0) << 4;
        // Bit 6 is set when the result is zero, as when B goes from 0xFF to 0x00.
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        // Bit 7 of F copies bit 7 of the result. Bit 1 is never ORed in, so the increment handlers
        // always leave it clear.
        flags |= emulator.B & 128;
        // F is written once, after every bit has been collected in flags, and Q then receives the
        // same byte.
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap353(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.B--;
        // The decrement handlers start from 2, so bit 1 of F is always set after a decrement; this
        // is the one structural difference from the increment version.
        int flags = 2;
        flags |= emulator.B & 40;
        flags |= emulator.F & 1;
        // Bit 2 is set only when the result is 127, the case where 0x80 dropped to 0x7F; for
        // example B = 0x80 gives 0x7F and sets it.
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 127) << 2;
        // Bit 4 is set when the low nibble of the result is 15, meaning it had to borrow; for
        // example 0x10 - 1 = 0x0F sets it, while 0x0F - 1 = 0x0E does not.
        flags |= Unsafe.BitCast<bool, byte>((emulator.B & 15) == 15) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.B == 0) << 6;
        flags |= emulator.B & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap354(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The old A is saved because A is overwritten on the next line, and bit 0 of the new F
        // comes from the bit that was shifted out.
        byte initialA = emulator.A;
        // A is promoted to int, so A << 1 can reach 9 bits; OR-ing in A >> 7 wraps the old top bit
        // to bit 0, and the byte cast drops bit 8. For example A = 0x81 gives 0x102 | 0x01 =
        // 0x103, which becomes 0x03.
        emulator.A = (byte)(emulator.A << 1 | emulator.A >> 7);
        int flags = emulator.A & 40;
        // 196 is 0b11000100, so bits 7, 6 and 2 of the old F survive. Bits 1 and 4 are not ORed in
        // anywhere, so the rotate handlers clear them.
        flags |= emulator.F & 196;
        // The old bit 7 becomes bit 0 of F; for A = 0x81 that bit is 1, so F bit 0 ends up set.
        flags |= (initialA >> 7) & 1;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap355(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // A temporary holds Shadow_AF so the two 16-bit values can trade places without one
        // overwriting the other; A and F change together through AF.
        ushort original = emulator.Shadow_AF;
        emulator.Shadow_AF = emulator.AF;
        // After the swap, F holds whatever flags were stored in Shadow_AF, but Q is still set to 0
        // and is not copied from F.
        emulator.AF = original;
        emulator.Q = 0;
    }

    private static void Overlap356(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C++;
        int flags = emulator.C & 40;
        flags |= emulator.F & 1;
        // Same rule as the B increment, applied to C: for example C = 0x7F gives 0x80, which sets
        // bit 2 (result is 128) and bit 4 (low nibble is 0) and bit 7, while bit 6 stays clear.
        flags |= Unsafe.BitCast<bool, byte>(emulator.C == 128) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.C & 15) == 0) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        flags |= emulator.C & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap357(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.C--;
        int flags = 2;
        flags |= emulator.C & 40;
        flags |= emulator.F & 1;
        // As in the B decrement, C = 0x80 gives 0x7F and sets bit 2 and bit 4; bit 1 is always
        // set.
        flags |= Unsafe.BitCast<bool, byte>(emulator.C == 127) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.C & 15) == 15) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.C == 0) << 6;
        flags |= emulator.C & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap358(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The old A is kept so that its bit 0, which is rotated out to the right, can go into bit
        // 0 of F.
        byte initialA = emulator.A;
        // A >> 1 drops bit 0, and A << 7 moves the old bit 0 to bit 7; the byte cast removes the
        // higher bits of the shifted int. For example A = 0x01 becomes 0x80.
        emulator.A = (byte)(emulator.A >> 1 | emulator.A << 7);
        // The old bit 0 of A becomes bit 0 of F, so A = 0x01 sets it and A = 0x02 clears it. Bits
        // 1 and 4 are left clear, and bits 7, 6 and 2 of the old F are kept.
        int flags = initialA & 1;
        flags |= emulator.A & 40;
        flags |= emulator.F & 196;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap359(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D++;
        int flags = emulator.D & 40;
        flags |= emulator.F & 1;
        // Same increment rule applied to D: D = 0xFF wraps to 0x00, which sets bit 6 and bit 4 but
        // leaves bit 2 clear.
        flags |= Unsafe.BitCast<bool, byte>(emulator.D == 128) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.D & 15) == 0) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        flags |= emulator.D & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap360(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.D--;
        int flags = 2;
        flags |= emulator.D & 40;
        flags |= emulator.F & 1;
        // Same decrement rule applied to D: D = 0x01 gives 0x00, which sets bit 6; bit 4 stays
        // clear because the low nibble is 0, not 15.
        flags |= Unsafe.BitCast<bool, byte>(emulator.D == 127) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.D & 15) == 15) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.D == 0) << 6;
        flags |= emulator.D & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap361(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // The old A is kept because its bit 7 must reach bit 0 of F after A has already been
        // replaced.
        byte initialA = emulator.A;
        // Unlike Overlap354, the bit shifted into position 0 is bit 0 of the old F, not the old
        // bit 7 of A. This line reads F before F is rebuilt, so the order of these statements
        // matters. For example A = 0x80 with F bit 0 clear gives A = 0x00, and the old bit 7 (1)
        // then becomes F bit 0.
        emulator.A = (byte)(emulator.A << 1 | emulator.F & 1);
        int flags = emulator.A & 40;
        // Bits 7, 6 and 2 of the old F are kept here as well, even though A may have become zero;
        // no new value for those bits is computed from the result.
        flags |= emulator.F & 196;
        flags |= (initialA >> 7) & 1;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap362(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E++;
        int flags = emulator.E & 40;
        flags |= emulator.F & 1;
        // Same increment rule applied to E; for example E = 0x0F gives 0x10, which sets bit 4
        // only, because the result is neither zero, nor 128, nor has bit 7 set.
        flags |= Unsafe.BitCast<bool, byte>(emulator.E == 128) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.E & 15) == 0) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        flags |= emulator.E & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap363(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        emulator.E--;
        int flags = 2;
        flags |= emulator.E & 40;
        flags |= emulator.F & 1;
        // Same decrement rule applied to E; for example E = 0x00 wraps to 0xFF, which sets bit 4
        // (low nibble 15) and bit 7, while bit 2 stays clear.
        flags |= Unsafe.BitCast<bool, byte>(emulator.E == 127) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.E & 15) == 15) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.E == 0) << 6;
        flags |= emulator.E & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap364(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        byte initialA = emulator.A;
        // Bit 0 of the old F is shifted into bit 7 of A, and the old bit 0 of A falls off the
        // right end. For example A = 0x01 with F bit 0 set gives A = 0x80.
        emulator.A = (byte)(emulator.A >> 1 | (emulator.F & 1) << 7);
        int flags = emulator.A & 40;
        flags |= emulator.F & 196;
        // The bit that fell off, the old bit 0 of A, becomes F bit 0; in the example above that is
        // 1, so the bit stays set.
        flags |= initialA & 1;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap365(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // IXH gets exactly the same treatment as the 8-bit registers above: bits 3 and 5 are
        // copied, bit 0 of F is kept, bit 1 is cleared, and bits 2, 4, 6 and 7 are derived from
        // the new value.
        emulator.IXH++;
        int flags = emulator.IXH & 40;
        flags |= emulator.F & 1;
        flags |= Unsafe.BitCast<bool, byte>(emulator.IXH == 128) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXH & 15) == 0) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.IXH == 0) << 6;
        flags |= emulator.IXH & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }

    private static void Overlap366(Z80StepEmulator emulator)
    {
        emulator.opcodeStepTable = OpcodeStepTableNoPrefix;
        // Decrement of IXH, with the same rule as the other decrements; for example IXH = 0x80
        // gives 0x7F, which sets bits 1, 2, 3, 4 and 5 of F, that is 0x3E, plus whatever bit 0 F
        // already had.
        emulator.IXH--;
        int flags = 2;
        flags |= emulator.IXH & 40;
        flags |= emulator.F & 1;
        flags |= Unsafe.BitCast<bool, byte>(emulator.IXH == 127) << 2;
        flags |= Unsafe.BitCast<bool, byte>((emulator.IXH & 15) == 15) << 4;
        flags |= Unsafe.BitCast<bool, byte>(emulator.IXH == 0) << 6;
        flags |= emulator.IXH & 128;
        emulator.F = (byte)flags;
        emulator.Q = emulator.F;
    }
}
