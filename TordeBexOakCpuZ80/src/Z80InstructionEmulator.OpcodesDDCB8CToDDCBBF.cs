/*
 * Implements the bit-reset forms that reach memory through IX plus a signed displacement, for bits
 * 1 to 7. Each handler adds the displacement byte in latch to IX and stores the result in both WZ
 * and address. It then asks the bus handler for a memory read, clears one bit of data with an AND
 * mask, and asks for a memory write of the masked byte to the same address. Variants whose names
 * end in a register letter also copy the masked byte into that register before the write request.
 * The unsuffixed variants change no register other than WZ in their own body. The handler is
 * passed by ref and may be a ref struct, so any state it changes during the two requests stays
 * with the caller's instance.
 */
namespace TordeBex.OakCpu.Z80
{
    public sealed partial class Z80InstructionEmulator
    {
        /// <summary>
        /// Clears bit 1 (mask 253, binary 11111101) of the byte at IX+d and also loads the result
        /// into H. Example: IX = 0x4000 and latch = 0x05 give address 0x4005, and a byte of 0xFF
        /// there becomes 0xFD, which ends up in both H and memory.
        /// </summary>
        private static int RES_0x01_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            // latch is reinterpreted as sbyte, so values 0x80 to 0xFF count backwards: latch =
            // 0xFB is -5, and IX = 0x4000 then yields 0x3FFB. The sum is an int, and the ushort
            // cast wraps it into 0 to 0xFFFF.
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            // The mask on the next line works on whatever data holds once this request returns;
            // the value passed here is data's earlier content.
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 253);
            // H is assigned before the write request, so H already holds the new value while the
            // handler processes the write.
            emulator.H = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            // No branch comes before this return, so every call issues exactly one read request
            // and one write request.
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Same sequence as the H variant, with L as the copy target. Example: a byte of 0x02 read
        /// from IX+d becomes 0x00 because bit 1 is its only set bit, so L becomes 0 and a zero byte
        /// is written back.
        /// </summary>
        private static int RES_0x01_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            // Wraparound example: IX = 0xFFFE with latch 0x03 sums to 0x10001, and the cast keeps
            // 0x0001.
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            // The read and the write both use emulator.address, which nothing changes in between,
            // so the bit is reset in place at a single location.
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 253);
            emulator.L = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Resets bit 1 at IX+d without copying the result to any register, so this body changes
        /// only WZ, address and data. Example: a byte of 0x03 becomes 0x01.
        /// </summary>
        private static int RES_0x01_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            // WZ is set here as well, even though no register receives the result, so this form
            // leaves the same WZ as the register-copying forms.
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            // An AND mask never sets bits. A byte that already has bit 1 clear, such as 0x5C, is
            // written back unchanged.
            emulator.data = (byte)(emulator.data & 253);
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }

        /// <summary>
        /// Copies the masked byte into A. Example: IX = 0x8000 and latch = 0x80 give a displacement
        /// of -128 and address 0x7F80, and a byte of 0xAA (10101010) becomes 0xA8.
        /// </summary>
        private static int RES_0x01_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 253);
            // A is overwritten with the memory result whatever it held before; its old content
            // takes no part in the computation.
            emulator.A = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Bit 2 uses mask 251 (11111011). Example: IX = 0x2000 and latch = 0x10 give address
        /// 0x2010, and a byte of 0x0F becomes 0x0B, which is stored in B and written back.
        /// </summary>
        private static int RES_0x02_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            // Only this constant differs from the bit 1 handlers; the mask is ~(1 << bit) kept to
            // a byte, so here ~4 gives 251.
            emulator.data = (byte)(emulator.data & 251);
            emulator.B = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x0000 and latch = 0xFF (-1) make the int sum -1, which the ushort cast
        /// turns into address 0xFFFF; a byte of 0x04 becomes 0x00, so C receives 0.
        /// </summary>
        private static int RES_0x02_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 251);
            emulator.C = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xFB already has bit 2 clear, so D receives 0xFB and the same byte is
        /// written back.
        /// </summary>
        private static int RES_0x02_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 251);
            emulator.D = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x5A00 and latch = 0x7F, the largest forward displacement (+127), give
        /// 0x5A7F; a byte of 0x84 becomes 0x80 in E.
        /// </summary>
        private static int RES_0x02_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 251);
            emulator.E = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0x36 (00110110) becomes 0x32 (00110010), which is written both to H
        /// and to IX+d.
        /// </summary>
        private static int RES_0x02_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 251);
            emulator.H = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: latch = 0x00 addresses IX itself, so with IX = 0x6000 and a byte of 0xFF, both
        /// L and memory get 0xFB.
        /// </summary>
        private static int RES_0x02_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 251);
            emulator.L = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Register-free form of the bit 2 reset. Example: a byte of 0x07 at IX+d becomes 0x03 in
        /// memory.
        /// </summary>
        private static int RES_0x02_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 251);
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }

        /// <summary>
        /// Example: IX = 0x9000 and latch = 0xF0 (-16) give 0x8FF0, and a byte of 0x24 becomes
        /// 0x20, which A then holds.
        /// </summary>
        private static int RES_0x02_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 251);
            // The copy takes the masked value, not the byte as read, so A never has bit 2 set
            // after this handler.
            emulator.A = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Bit 3 uses mask 247 (11110111), which is ~8 as a byte. Example: a byte of 0x08 becomes
        /// 0x00, so B receives 0.
        /// </summary>
        private static int RES_0x03_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            // WZ is written first and address is copied from it, so both hold the same effective
            // address for the rest of the method.
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            emulator.B = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x1234 and latch = 0x22 give 0x1256, and a byte of 0x9F (10011111) becomes
        /// 0x97 in both C and memory.
        /// </summary>
        private static int RES_0x03_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            emulator.C = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0xFF90 and latch = 0x70 sum to 0x10000, which wraps to 0x0000; a byte of
        /// 0xFF becomes 0xF7 in D.
        /// </summary>
        private static int RES_0x03_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            emulator.D = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0x77 (01110111) has bit 3 clear, so E receives 0x77 and memory is
        /// rewritten with the same value.
        /// </summary>
        private static int RES_0x03_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            emulator.E = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x3000 and latch = 0x81 (-127) give 0x2F81, and a byte of 0x1C (00011100)
        /// becomes 0x14 in H.
        /// </summary>
        private static int RES_0x03_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            emulator.H = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xC8 (11001000) becomes 0xC0, which goes to L and back to memory.
        /// </summary>
        private static int RES_0x03_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            emulator.L = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// No register is loaded here. Example: a byte of 0x0A (00001010) becomes 0x02 at IX+d.
        /// </summary>
        private static int RES_0x03_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            // Nothing between the mask and this call changes data, so the byte written equals the
            // masked byte.
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }

        /// <summary>
        /// Example: IX = 0x7000 and latch = 0x40 give 0x7040, and a byte of 0xFE (11111110) becomes
        /// 0xF6 in A.
        /// </summary>
        private static int RES_0x03_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 247);
            emulator.A = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Bit 4 uses mask 239 (11101111). Example: a byte of 0x10 becomes 0x00, so B receives 0.
        /// </summary>
        private static int RES_0x04_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            // The cast back to byte is needed because & on two byte-range operands yields an int
            // in C#.
            emulator.data = (byte)(emulator.data & 239);
            emulator.B = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0xC000 and latch = 0xC0 (-64) give 0xBFC0, and a byte of 0x3F (bit 4 set)
        /// becomes 0x2F in C.
        /// </summary>
        private static int RES_0x04_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 239);
            emulator.C = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xEF already lacks bit 4, so D and memory both get 0xEF unchanged.
        /// </summary>
        private static int RES_0x04_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 239);
            emulator.D = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x0100 and latch = 0x01 give 0x0101, and a byte of 0x55 (01010101) becomes
        /// 0x45 in E.
        /// </summary>
        private static int RES_0x04_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 239);
            emulator.E = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xF0 becomes 0xE0, which is written to H and to memory.
        /// </summary>
        private static int RES_0x04_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 239);
            emulator.H = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x8080 and latch = 0x80 (-128) give 0x8000, and a byte of 0x99 (10011001)
        /// becomes 0x89 in L.
        /// </summary>
        private static int RES_0x04_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 239);
            emulator.L = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0x1F becomes 0x0F at IX+d, and no register is loaded.
        /// </summary>
        private static int RES_0x04_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 239);
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }

        /// <summary>
        /// Example: IX = 0xFFFF and latch = 0x01 give 0x10000, which the cast turns into 0x0000; a
        /// byte of 0xFF becomes 0xEF in A.
        /// </summary>
        private static int RES_0x04_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 239);
            emulator.A = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Bit 5 uses mask 223 (11011111). Example: a byte of 0x61 (01100001) becomes 0x41 in B.
        /// </summary>
        private static int RES_0x05_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            emulator.B = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x2468 and latch = 0x9C (-100) give 0x2404, and a byte of 0x20 becomes
        /// 0x00, so C receives 0.
        /// </summary>
        private static int RES_0x05_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            emulator.C = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xDF already lacks bit 5, so 0xDF is stored in D and rewritten
        /// unchanged.
        /// </summary>
        private static int RES_0x05_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            emulator.D = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x4000 and latch = 0x3C give 0x403C, and a byte of 0xFF becomes 0xDF in E.
        /// </summary>
        private static int RES_0x05_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            emulator.E = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xA5 (10100101) becomes 0x85 in H.
        /// </summary>
        private static int RES_0x05_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            emulator.H = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x0010 and latch = 0xE0 (-32) give -16 as an int, which the cast turns
        /// into 0xFFF0; a byte of 0x30 becomes 0x10 in L.
        /// </summary>
        private static int RES_0x05_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            emulator.L = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0x3A (00111010) becomes 0x1A at IX+d, and no register is loaded.
        /// </summary>
        private static int RES_0x05_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }

        /// <summary>
        /// Example: IX = 0xA000 and latch = 0x0A give 0xA00A, and a byte of 0x7E (01111110) becomes
        /// 0x5E in A.
        /// </summary>
        private static int RES_0x05_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 223);
            emulator.A = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Bit 6 uses mask 191 (10111111). Example: a byte of 0x40 becomes 0x00, so B receives 0.
        /// </summary>
        private static int RES_0x06_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            emulator.B = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x5000 and latch = 0xA0 (-96) give 0x4FA0, and a byte of 0xC3 (11000011)
        /// becomes 0x83 in C.
        /// </summary>
        private static int RES_0x06_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            emulator.C = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xBF already lacks bit 6, so D gets 0xBF and memory keeps that value.
        /// </summary>
        private static int RES_0x06_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            emulator.D = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x0000 and latch = 0x50 give 0x0050, and a byte of 0x6D (01101101) becomes
        /// 0x2D in E.
        /// </summary>
        private static int RES_0x06_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            emulator.E = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xFF becomes 0xBF, which goes to H and back to memory.
        /// </summary>
        private static int RES_0x06_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            emulator.H = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0xFFF0 and latch = 0x20 give 0x10010, which the cast turns into 0x0010; a
        /// byte of 0x44 becomes 0x04 in L.
        /// </summary>
        private static int RES_0x06_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            emulator.L = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0x7F becomes 0x3F at IX+d, and no register is loaded.
        /// </summary>
        private static int RES_0x06_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }

        /// <summary>
        /// Example: IX = 0x6000 and latch = 0xC8 (-56) give 0x5FC8, and a byte of 0xE0 becomes 0xA0
        /// in A.
        /// </summary>
        private static int RES_0x06_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 191);
            emulator.A = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Bit 7 uses mask 127 (01111111) to clear the top bit. Example: a byte of 0x80 becomes
        /// 0x00, so B receives 0.
        /// </summary>
        private static int RES_0x07_IX_plus_d_B<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            // After this mask the byte is at most 0x7F, so the result read as a signed byte is
            // never negative.
            emulator.data = (byte)(emulator.data & 127);
            emulator.B = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x3456 and latch = 0x10 give 0x3466, and a byte of 0x9A (10011010) becomes
        /// 0x1A in C.
        /// </summary>
        private static int RES_0x07_IX_plus_d_C<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 127);
            emulator.C = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0x7F has bit 7 clear, so D receives 0x7F and the byte is rewritten
        /// unchanged.
        /// </summary>
        private static int RES_0x07_IX_plus_d_D<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 127);
            emulator.D = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0x0050 and latch = 0xB0 (-80) give an int sum of 0 and address 0x0000, and
        /// a byte of 0xF1 becomes 0x71 in E.
        /// </summary>
        private static int RES_0x07_IX_plus_d_E<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 127);
            emulator.E = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xC0 becomes 0x40 in H.
        /// </summary>
        private static int RES_0x07_IX_plus_d_H<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 127);
            emulator.H = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: IX = 0xEEEE and latch = 0x11 give 0xEEFF, and a byte of 0xFF becomes 0x7F in L.
        /// </summary>
        private static int RES_0x07_IX_plus_d_L<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 127);
            emulator.L = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
        
        /// <summary>
        /// Example: a byte of 0xAB (10101011) becomes 0x2B at IX+d, and no register is loaded.
        /// </summary>
        private static int RES_0x07_IX_plus_d<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 127);
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }

        /// <summary>
        /// Example: IX = 0x8000 and latch = 0x7F give 0x807F, and a byte of 0x81 becomes 0x01,
        /// which lands in A and in memory.
        /// </summary>
        private static int RES_0x07_IX_plus_d_A<THandler>(Z80InstructionEmulator emulator, ref THandler handler) where THandler : IZ80BusHandler, allows ref struct
        {
            emulator.WZ = (ushort)(emulator.IX + (sbyte)emulator.latch);
            emulator.address = emulator.WZ;
            handler.OnActionRequired(ActionRequired.MemoryRead, emulator.address, emulator.data);
            emulator.data = (byte)(emulator.data & 127);
            emulator.A = emulator.data;
            handler.OnActionRequired(ActionRequired.MemoryWrite, emulator.address, emulator.data);
            return emulator.CompleteInstruction(false, 9);
        }
    }
}
