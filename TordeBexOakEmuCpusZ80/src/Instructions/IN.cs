/*
 * Reads from an I/O port. Register forms go to Execute_Register along with the opcode. The bare
 * (C) form reads port BC, updates flags and discards the byte. The helpers differ in what they
 * store and whether they touch F.
 */
using System.Diagnostics.Contracts;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed partial class IN() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        if (opcode.Children.UnsafeFirst.Is(NodeType.Register, out Register? register))
        {
            Execute_Register(emulator, opcode, register);
        }
        else
        {
            Execute_C(emulator);
        }
    }

    private static void Execute_Register_C(Z80Emulator emulator, Register register)
    {
        Registers registers = emulator.Registers;

        // The full BC value is the port number.
        byte value = emulator.IO.Read(registers.BC);
        registers.WZ = (ushort)(registers.BC + 1);
        
        registers.SetRegister(register, value);
        SetFlags(emulator, value);
    }
    
    private static void Execute_A_Byte(Z80Emulator emulator, ByteLiteral byteLiteral)
    {
        Registers registers = emulator.Registers;

        byte A = registers.A;
        // The port's high byte is the old A: A=0x12 with 0x34 reads port 0x1234 and sets WZ to
        // 0x1235. This form leaves F unchanged.
        int port = (A << 8) | byteLiteral.Value;
        byte value = emulator.IO.Read(port);
        
        registers.A = value;
        registers.WZ = (ushort)((A << 8) + byteLiteral.Value + 1);
    }
    
    private static void Execute_C(Z80Emulator emulator)
    {
        Registers registers = emulator.Registers;

        byte value = emulator.IO.Read(registers.BC);
        SetFlags(emulator, value);
        registers.WZ = (ushort)(registers.BC + 1);
    }
    
    /// <summary>
    /// C is kept, H and N are cleared, PV reflects parity, and S, X and Y are copied from the byte
    /// read.
    /// </summary>
    private static void SetFlags(Z80Emulator emulator, byte value)
    {
        int f = emulator.Registers.F;
        f = Flags.Set.PV(f, value.Parity());
        f = Flags.Set.Z(f, value == 0);
        f = Flags.Reset.HN(f);
        f = Flags.Copy.SXY(f, value);
        emulator.Registers.F = (byte)f;
        emulator.Flags.Modified = true;
    }
}
