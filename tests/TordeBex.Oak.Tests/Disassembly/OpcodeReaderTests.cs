/*
 * Three readers built over the same Z80 opcode lookup must agree: each decodes a full byte
 * sequence into an instruction, while TryRead returns false and Read throws when the bytes end
 * before the instruction does.
 */
using TordeBex.OakAsm.Disassembly;
using TordeBex.OakAsm.Disassembly.OpcodeReader;
using TordeBex.OakAsm.Formatting;
using TordeBex.OakAsm.Z80;
using Xunit;

namespace TordeBex.Oak.Tests.Disassembly;

public class OpcodeReaderTests
{
    [Theory]
    [InlineData(typeof(OpcodeReader))]
    [InlineData(typeof(CachedOpcodeReader))]
    [InlineData(typeof(TrieCachedOpcodeReader))]
    public void EachReaderReadsAnInstructionFromBytes(Type readerType)
    {
        var reader = (IOpcodeReader)Activator.CreateInstance(readerType, new OpcodeInstructionLookup(Z80Assembly.OpcodeDefinitions))!;

        // The displacement byte 0xFD is signed, so it reads as -3 and prints as a subtraction of
        // $03.
        Assert.Equal("LD A, (IX - $03)", AssemblyFormatter.Default.Write(reader.Read([0xDD, 0x7E, 0xFD])));
        Assert.True(reader.TryRead([0xED, 0xB0], out var opcode));
        Assert.Equal("LDIR", opcode.Name);
        Assert.False(reader.TryRead([0xC3, 0x00], out _));
        Assert.Throws<InvalidOperationException>(() => reader.Read([0xDD]));
    }
}
