/*
 * Performs one block output step, moving HL up by one, and then sets the flags from the byte sent.
 */
using System.Runtime.CompilerServices;
using TordeBex.OakAsm.Ast;

// ReSharper disable UseRangeOperator

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class OUTI : OutputBlock
{
    public OUTI()
        : base(+1)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var value = ExecuteIteration(emulator);
        SetFlags(emulator, value);
    }
}
