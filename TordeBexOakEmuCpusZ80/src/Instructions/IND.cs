/*
 * Performs one block input step that moves HL down, setting WZ to the original BC minus one before
 * B is decremented.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class IND : InputBlock
{
    public IND()
        : base(-1)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        emulator.Registers.WZ = (ushort) (emulator.Registers.BC + HLModifier);
        var value = ExecuteIteration(emulator);
        SetFlags(emulator, value);
    }
}
