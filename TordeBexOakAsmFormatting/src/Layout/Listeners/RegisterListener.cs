/*
 * Writes a register argument's name in the case the configuration chooses.
 */
using System.Text;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Formatting.Configuration;

namespace TordeBex.OakAsm.Formatting.Layout.Listeners;

internal sealed class RegisterListener : ArgumentListener<Register>
{
    /// <summary>
    /// With Registers.Case and Opcodes.Case both null, Defaults.Case applies, which is upper unless
    /// configured.
    /// </summary>
    protected override void WriteText(StringBuilder assembly, FormattingConfiguration configuration, Register register)
    {
        // The first non-null case wins: registers, then opcodes, then defaults.
        assembly.Append(register, configuration.Opcodes.Registers.Case ?? configuration.Opcodes.Case ?? configuration.Defaults.Case);
    }
}
