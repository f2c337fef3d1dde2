using System.Diagnostics.CodeAnalysis;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public abstract class Z80Instruction(bool shouldAdvance = true) : Instruction<Z80Emulator>(shouldAdvance)
{
    /// <summary>
    /// Returns an effective address without reading memory. Indexed forms also set WZ to the
    /// address.
    /// </summary>
    protected static ushort GetAddress(Z80Emulator emulator, OakAsmNode argument)
    {
        // The handling below of IX/IY+d instructions where Register refers to IY or IX is a bit confusing, but is because the AST aligns
        // with how the instruction is written in assembly. E.g. `LD A,IY+10` compiles to `FD 7E 0A`. Whereas things like the Opcode attribute
        // contain a specific pair for the instruction.

        if (argument.Is<ValueAt>(out var valueAt))
        {
            if (valueAt.Children.UnsafeFirst.Is<Register>(out var register))
            {
                var registers = emulator.Registers;
                var value = registers.GetRegisterPair(register);
                if (valueAt.Children.Count == 2)
                {
                    var offset = valueAt.Children.UnsafeGet(1).UnsafeAs<OffsetLiteral>().Value;
                    // The ushort cast wraps the address, so an index of 0xFFFF with offset +2
                    // gives 0x0001.
                    var indexedValue = (ushort)(value + offset);
                    registers.WZ = indexedValue;
                    return indexedValue;
                }
                return value;
            }

            // The only remaining case is an absolute address such as (nn).
            return valueAt.Children.UnsafeFirst.UnsafeAs<WordLiteral>().Value;
        }

        return argument.UnsafeAs<WordLiteral>().Value;
    }

    protected static byte LoadByte(Z80Emulator emulator, OakAsmNode argument)
    {
        // The handling below of IX/IY+d instructions where Register refers to IY or IX is a bit confusing, but is because the AST aligns
        // with how the instruction is written in assembly. E.g. `LD A,IY+10` compiles to `FD 7E 0A`. Whereas things like the Opcode attribute
        // contain a specific pair for the instruction.

        if (argument.Is<ValueAt>(out var valueAt))
        {
            var children = valueAt.Children;
            var valueAtArgument = children.UnsafeFirst;
            if (valueAtArgument.Is<Register>(out var register))
            {
                var registers = emulator.Registers;
                var value = registers.GetRegisterPair(register);
                if (children.Count == 2)
                {
                    var offset = children.UnsafeGet(1).UnsafeAs<OffsetLiteral>().Value;
                    // This sum is an int and does not wrap, so ReadByte receives the unwrapped
                    // value, while WZ gets the truncated one.
                    var indexedValue = value + offset;
                    registers.WZ = (ushort)indexedValue;
                    return emulator.Memory.ReadByte(indexedValue);
                }
                return emulator.Memory.ReadByte(value);
            }

            return emulator.Memory.ReadByte(valueAtArgument.UnsafeAs<WordLiteral>().Value);
        }

        if (argument.Is<ByteLiteral>(out var byteLiteral))
        {
            return byteLiteral.Value;
        }

        // The remaining case is a bare 8-bit register; any other node type will throw here.
        return emulator.Registers.GetRegister((Register)argument);
    }

    [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
    protected static ushort LoadWord(Z80Emulator emulator, OakAsmNode argument)
    {
        if (argument.Is<ValueAt>(out var valueAt))
        {
            var valueAtArgument = valueAt.Children.UnsafeFirst;
            if (valueAtArgument.Is<Register>(out var register))
            {
                return emulator.Memory.ReadWord(emulator.Registers.GetRegisterPair(register));
            }

            return emulator.Memory.ReadWord(valueAtArgument.UnsafeAs<WordLiteral>().Value);
        }

        return argument.UnsafeAs<WordLiteral>().Value;
    }
}
