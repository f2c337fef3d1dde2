/*
 * Performs one block input step that moves HL up, setting WZ to the original BC plus one before B
 * is decremented.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class INI : InputBlock
{
    public INI()
        : base(1)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        emulator.Registers.WZ = (ushort) (emulator.Registers.BC + HLModifier);
        var value = ExecuteIteration(emulator);
        SetFlags(emulator, value);
    }
}
