/*
 * Exchanges register contents. A memory first operand swaps the word at SP with the second-operand
 * pair. A shadow AF operand swaps AF with its shadow. Any other form swaps DE and HL. F changes
 * only through the AF swap.
 */
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class EX() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var register = opcode.Children.UnsafeGet(1).UnsafeAs<Register>();
        if (opcode.Children.UnsafeFirst.Type == NodeType.ValueAt)
        {
            ExchangeAddressInSPWithRegisterPair(emulator, register);
        }
        else
        {
            if (register.Index == Registers.Indices.ShadowAF)
            {
                ExchangeAFWithShadow(emulator);
            }
            else
            {
                ExchangeDEWithHL(emulator);
            }
        }
    }
    
    private static void ExchangeDEWithHL(Z80Emulator emulator)
    {
        Registers registers = emulator.Registers;
        (registers.DE, registers.HL) = (registers.HL, registers.DE);
    }
    
    private static void ExchangeAFWithShadow(Z80Emulator emulator)
    {
        Registers registers = emulator.Registers;
        (registers.AF, registers.Shadow.AF) = (registers.Shadow.AF, registers.AF);
    }

    private static void ExchangeAddressInSPWithRegisterPair(Z80Emulator emulator, Register registerPair)
    {
        Registers registers = emulator.Registers;
        ushort value = emulator.Memory.ReadWord(emulator.Registers.SP);
        ushort pair = registers.GetRegisterPair(registerPair);
        emulator.Memory.WriteWord(registers.SP, pair);
        registers.SetRegisterPair(registerPair, value);
        // Both memory accesses use the same SP, which itself does not move; WZ receives the word
        // taken from the stack.
        registers.WZ = value;
    }
}
