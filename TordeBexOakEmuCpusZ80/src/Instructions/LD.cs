using System.Runtime.CompilerServices;
using TordeBex.Ast;
using TordeBex.BinaryPrimitives;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Disassembly;

// ReSharper disable UseRangeOperator

namespace TordeBex.OakEmu.Cpus.Z80.Instructions;

public sealed class LD : Z80Instruction
{
    // Store the Register index values so we don't have to look them up on every iteration. Just be careful we don't get it
    // wrong if these enums ever change!
    private const int Register8BitA = Registers.Indices.A;
    private const int Register8BitR = Registers.Indices.R;
    private const int Register8BitI = Registers.Indices.I;
    private const int Register16BitBC = Registers.Indices.BC;
    private const int Register16BitDE = Registers.Indices.DE;

    public LD()
        : base(true)
    {
    }

    public override void Execute(Z80Emulator emulator, Opcode opcode)
    {
        var definition = opcode.UnsafeGetDefinition();
        // The definition's parameter types, not the child nodes, pick the path, so any first
        // parameter that is not a register reaches ExecuteStore.
        var firstParameterType = definition.UnsafeGetParameter(0).Type;
        if (firstParameterType == ParameterType.Register)
        {
            var secondParameterType = definition.UnsafeGetParameter(1).Type;
            if (secondParameterType == ParameterType.Register)
            {
                ExecuteCopy(emulator, opcode);
            }
            else
            {
                ExecuteLoad(emulator, opcode);
            }
        }
        else
        {
            ExecuteStore(emulator, opcode);
        }
    }

    private static void ExecuteCopy(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var destination = opcode.Children.UnsafeFirst.UnsafeAs<Register>();
        var source = opcode.Children.UnsafeGet(1).UnsafeAs<Register>();

        // From here we only use the register index as a performance optimisation. We could use destination.Is(Register.A) etc. But we're skipping the
        // null check / bounds check of props on Node<>. As we have a finite number of registers, and an indexer that works by index in constant time,
        // using the index here is faster.
        if (destination.IsPair)
        {
            // Only the destination's IsPair is checked, so the source is read as a pair as well.
            registers.SetRegisterPair(destination, registers.GetRegisterPair(source));
        }
        else
        {
            var value = registers.GetRegister(source);
            registers.SetRegister(destination, value);
            // The two-sided range test is folded into one unsigned compare. For R the difference
            // is 0 and passes. An index below R underflows to a value near four billion and fails,
            // as does any index above I. This relies on I's index being no lower than R's.
            static bool IsIOrR(int x) => unchecked((uint) (x - Register8BitR)) <= (Register8BitI - Register8BitR);

            var sourceIndex = source.Index;
            if (IsIOrR(sourceIndex))
            {
                // Starting from the current F lets bits not written below, such as C, carry over.
                int flags = registers.F;
                // On NMOS this isn't consistent, see Undocumented for details.
                flags = Flags.Set.PV(flags, emulator.Interrupts.IFF2);
                flags = Flags.Set.Z(flags, value == 0x00);
                flags = Flags.Reset.HN(flags);
                flags = Flags.Copy.SXY(flags, value);

                registers.F = (byte) flags;
                emulator.Flags.Modified = true;
            }
        }
    }

    /// <summary>
    /// Loads an immediate or memory operand into a register or pair. WZ is then set for
    /// word-literal address forms, and for A loaded through low-indexed pairs.
    /// </summary>
    private static void ExecuteLoad(Z80Emulator emulator, Opcode opcode)
    {
        var registers = emulator.Registers;
        var destination = opcode.Children.UnsafeFirst.UnsafeAs<Register>();
        var argument = opcode.Children.UnsafeGet(1);

        // See ExecuteCopy.
        if (destination.IsPair)
        {
            var value = LoadWord(emulator, argument);
            registers.SetRegisterPair(destination, value);

            // Index registers don't store address to WZ.
            if (argument.Children.FirstOrNull?.Is(out WordLiteral address) ?? false)
            {
                // WZ is the address plus one, as 0x4000 giving 0x4001. The cast wraps 0xFFFF to
                // 0x0000.
                registers.WZ = (ushort) (address.Value + 1);
            }
        }
        else
        {
            // Only A gets this WZ handling. Loads into other 8-bit registers leave WZ as it was.
            if (destination.Index == Register8BitA)
            {
                registers.A = LoadByte(emulator, argument);
                if (argument.Is(out ValueAt valueAt))
                {
                    var innerArgument = valueAt.Children.UnsafeFirst;
                    if (innerArgument.Is(out WordLiteral address))
                    {
                        registers.WZ = (ushort) (address.Value + 1);
                    }
                    else
                    {
                        var register = innerArgument.UnsafeAs<Register>();
                        // The index bound limits this WZ update to pairs whose index is no greater
                        // than DE's.
                        if (register.Index <= Register16BitDE)
                        {
                            var value = registers.GetRegisterPair(register);
                            registers.WZ = (ushort) (value + 1);
                        }
                    }
                }
            }
            else
            {
                // Other 8-bit destinations are set through the generic indexer with no WZ change.
                registers.SetRegister(destination, LoadByte(emulator, argument));
            }
        }
    }

    /// <summary>
    /// Writes a byte literal or a register to memory. A pair store goes to a word-literal address
    /// and sets WZ to that address plus one. Storing A combines the low byte of the address plus
    /// one with A for WZ. For example, address 0x40FF with A 0x12 pairs 0x00 with 0x12.
    /// </summary>
    private static void ExecuteStore(Z80Emulator emulator, Opcode opcode)
    {
        var destination = opcode.Children.UnsafeFirst;
        // A byte literal source needs no WZ update here, although StoreByte may still set WZ for
        // an indexed address.
        if (opcode.Children.UnsafeGet(1).Is(out ByteLiteral byteLiteral))
        {
            StoreByte(emulator, destination, byteLiteral.Value);
        }
        else
        {
            var register = opcode.Children.UnsafeGet(1).UnsafeAs<Register>();
            if (register.IsPair)
            {
                // Pair stores accept only a literal address, so the ValueAt's first child is cast
                // straight to WordLiteral.
                var address = destination.Children.UnsafeFirst.UnsafeAs<WordLiteral>().Value;
                var value = emulator.Registers.GetRegisterPair(register);
                emulator.Memory.WriteWord(address, value);
                emulator.Registers.WZ = (ushort) (address + 1);
            }
            else
            {
                var value = emulator.Registers.GetRegister(register);
                StoreByte(emulator, destination, value);
                if (register.Index == Register8BitA)
                {
                    var innerArgument = destination.UnsafeAs<ValueAt>().Children.UnsafeFirst;
                    if (innerArgument.Is(out WordLiteral address))
                    {
                        // The byte cast keeps only the low byte, so an address of 0xFFFF
                        // contributes 0x00.
                        emulator.Registers.WZ = ((byte) (address.Value + 1), emulator.Registers.A).ToUInt16();
                    }
                    else
                    {
                        var registerIndex = innerArgument.UnsafeAs<Register>().Index;
                        // Only BC and DE addressing changes WZ. Other register addresses, such as
                        // (HL), leave it.
                        if (registerIndex is Register16BitBC or Register16BitDE)
                        {
                            emulator.Registers.WZ = unchecked(((byte) (emulator.Registers.GetRegisterPair(innerArgument.UnsafeAs<Register>()) + 1), emulator.Registers.A).ToUInt16());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves a ValueAt destination to an address and writes the byte there. The address is
    /// either a register pair, plus an offset as a second child for indexed forms, or a word
    /// literal.
    /// </summary>
    private static void StoreByte(Z80Emulator emulator, OakAsmNode argument, byte value)
    {
        var address = argument.UnsafeAs<ValueAt>();
        var valueAtNode = address.Children.UnsafeFirst;
        int addressValue;
        if (valueAtNode.Is(out Register register))
        {
            var registers = emulator.Registers;
            addressValue = registers.GetRegisterPair(register);
            // Two children mean an indexed form such as (IX+d). For example, base 0x5000 with
            // offset -3 writes to 0x4FFD and sets WZ to 0x4FFD.
            if (address.Children.Count == 2)
            {
                addressValue += address.Children.UnsafeGet(1).UnsafeAs<OffsetLiteral>().Value;
                registers.WZ = (ushort) addressValue; // Not strictly true as there may be another instruction before the write if it is undocumented...
            }
        }
        else
        {
            addressValue = valueAtNode.UnsafeAs<WordLiteral>().Value;
        }

        emulator.Memory.WriteByte(addressValue, value);
    }
}
