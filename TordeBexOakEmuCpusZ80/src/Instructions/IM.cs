/*
 * Selects the interrupt mode from the operand: 0 and 1 map directly, and any other value selects
 * mode 2.
 */
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class IM() : Z80Instruction(shouldAdvance: true)
{
    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var im = opcode.Children.UnsafeFirst.UnsafeAs<BitLiteral>();
        emulator.Interrupts.IM = im.Value switch
        {
            0 => InterruptMode.IM0,
            1 => InterruptMode.IM1,
            _ => InterruptMode.IM2
        };
    }
}
