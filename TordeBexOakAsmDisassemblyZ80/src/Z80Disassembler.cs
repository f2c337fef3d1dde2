/*
 * Gives the base disassembler the Z80 control-flow rules: which instructions lead to other code
 * addresses, and which end a straight run of code.
 */
using TordeBex.Ast;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Literals;
using TordeBex.OakAsm.Z80;

namespace TordeBex.OakAsm.Disassembly.Z80;

public sealed class Z80Disassembler : Disassembler
{
    public static Z80Disassembler Instance { get; } = new Z80Disassembler();

    private Z80Disassembler()
        : base(Z80Assembly.OpcodeDefinitions)
    {
    }

    protected override IEnumerable<Location> GetJumpLocations(Opcode opcode)
    {
        switch (opcode.Name)
        {
            // An address is yielded only when the last operand is a word literal, so a
            // register-indirect jump adds no location.
            case "CALL" or "JP":
                if (opcode.Children.LastIfTypeOrDefault<WordLiteral>() is { } address)
                {
                    yield return new Location(address.Value);
                }

                break;
            case "JR" or "DJNZ":
                if (opcode.Children.LastOfTypeOrDefault<OffsetLiteral>() is { } offset)
                {
                    // The relative target counts from the end of the instruction and wraps to 16
                    // bits: JR at 0x1000, length 2, offset 5 gives 0x1007.
                    yield return new Location((ushort)(opcode.Location + offset.Value + opcode.Definition.Length));
                }

                break;
        }
    }

    /// <summary>
    /// Conditional jumps and returns, CALL and DJNZ can fall through, so they do not end the block.
    /// </summary>
    protected override bool IsTerminator(Opcode opcode)
    {
        return opcode.Name switch
        {
            "JP" => HasNoCondition(opcode),
            "JR" => HasNoCondition(opcode),
            "RET" => HasNoCondition(opcode),
            "RETI" => true,
            "RETN" => true,
            _ => false
        };
    }

    private static bool HasNoCondition(Opcode opcode) => opcode.Children.FirstIfTypeOrDefault<Condition>() == null;
}
