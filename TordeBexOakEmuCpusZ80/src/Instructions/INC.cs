/*
 * Supplies the add-one step and its flag rule to the Crement base; results are returned as int, so
 * a byte 0xFF comes back as 0x100.
 */
using System.Runtime.CompilerServices;
using TordeBex.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class INC : Crement
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override int Perform(byte value) => unchecked(value + 1);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override int Perform(ushort value) => unchecked(value + 1);

    /// <summary>
    /// H is set when the low nibble wrapped to zero, as 0x0F becoming 0x10; overflow is set only
    /// when the result is 0x80.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override int GetHNPV(byte newValue)
        => Flags.Set.PV((newValue & 0x0f) == 0 ? Flags.Masks.H : 0, newValue == 0x80);
}
