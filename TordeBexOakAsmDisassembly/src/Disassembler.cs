using TordeBex.OakAsm.Assembly;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Disassembly.OpcodeReader;

namespace TordeBex.OakAsm.Disassembly;

/// <summary>
/// Follows the code paths from the start addresses and lays the bytes out as a <see cref="Source"/>: an ORG, the
/// opcodes found, labels at jump targets and DEFB for every byte no path reached. Addresses index the bytes.
/// </summary>
public abstract class Disassembler
{
    /// <summary>
    /// Data bytes per DEFB line.
    /// </summary>
    private const int BytesPerDefB = 8;

    /// <summary>
    /// The non-caching reader: a cached reader hands out one Opcode per byte pattern, which cannot sit twice in a tree.
    /// </summary>
    private readonly OpcodeReader.OpcodeReader reader;

    protected Disassembler(IEnumerable<OpcodeDefinition> definitions)
    {
        reader = new OpcodeReader.OpcodeReader(new OpcodeInstructionLookup(definitions));
    }

    protected abstract IEnumerable<Location> GetJumpLocations(Opcode opcode);

    protected abstract bool IsTerminator(Opcode opcode);

    public Source Disassemble(DisassemblerOptions options, string fileName, ReadOnlyMemory<byte> memory, IEnumerable<ushort> startAddresses)
    {
        var context = new DisassemblerContext(options, fileName, memory);
        var start = options.ExcludeBefore ?? 0;
        var opcodes = new Dictionary<int, Opcode>();

        context.Queue.Enqueue(startAddresses.Where(address => IsInRange(context, address)).Select(address => new Location(address)));
        while (context.Queue.TryDequeue(out var location))
        {
            FollowPath(context, (ushort)location, opcodes);
        }

        List<OakAsmNode> nodes = [new Org(new Location(start))];
        var targets = opcodes.Values.SelectMany(GetJumpLocations).Select(target => (ushort)target).ToHashSet();
        var labels = new Dictionary<ushort, Label>();
        var data = new List<byte>();

        for (var address = (int)start; address < memory.Length;)
        {
            var hasOpcode = opcodes.TryGetValue(address, out var opcode);
            var name = options.KnownLabels.GetValueOrDefault((ushort)address) ?? (hasOpcode && targets.Contains((ushort)address) ? $"L{address:X4}" : null);

            if (name != null || hasOpcode)
            {
                AddData(nodes, data);
            }

            if (name != null)
            {
                var label = new Label(name);
                labels[(ushort)address] = label;
                nodes.Add(label);
            }

            if (hasOpcode)
            {
                // An opcode starting inside this one (a jump into its middle) is left out.
                nodes.Add(opcode!);
                address += opcode!.Definition.Length;
            }
            else
            {
                data.Add(memory.Span[address++]);
            }
        }

        AddData(nodes, data);

        // Known labels that fell on no laid-out address become constants, so references to them still read by name.
        foreach (var (address, name) in options.KnownLabels.Where(known => !labels.ContainsKey(known.Key)))
        {
            var label = new Label(name);
            labels[address] = label;
            nodes.InsertRange(1, [label, new Equ(address)]);
        }

        var source = new Source(nodes);
        LabelReplacer.Replace(source, labels);
        return source;
    }

    /// <summary>
    /// Reads opcodes from one address on until a terminator, an address already queued or the end of the bytes,
    /// queuing the jump targets when jumps are followed.
    /// </summary>
    private void FollowPath(DisassemblerContext context, ushort address, Dictionary<int, Opcode> opcodes)
    {
        while (reader.TryRead(new SpanMemoryReader(context.Memory.Span, address), out var opcode))
        {
            ((IHasLocation)opcode).SetLocation(new Location(address));
            opcodes[address] = opcode;

            if (context.Options.FollowJumps)
            {
                context.Queue.Enqueue(GetJumpLocations(opcode).Where(target => IsInRange(context, (ushort)target)));
            }

            var next = address + opcode.Definition.Length;
            if (IsTerminator(opcode) || !IsInRange(context, next) || context.Queue.HasBeenQueued(new Location((ushort)next)))
            {
                return;
            }

            address = (ushort)next;
            context.Queue.MarkAsProcessed(new Location(address));
        }
    }

    private static void AddData(List<OakAsmNode> nodes, List<byte> data)
    {
        foreach (var chunk in data.Chunk(BytesPerDefB))
        {
            nodes.Add(new DefB(chunk[0], chunk.Skip(1).Select(value => (DataValue)value).ToArray()));
        }

        data.Clear();
    }

    private static bool IsInRange(DisassemblerContext context, int address) => address >= (context.Options.ExcludeBefore ?? 0) && address < context.Memory.Length;
}
