using TordeBex.Ast;
using TordeBex.Ast.Listening;
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Ast.Validation;
using TordeBex.OakAsm.IO;
using TordeBex.OakAsm.IO.Listeners;

namespace TordeBex.OakAsm;

/// <summary>
/// Assembles a source tree with an opcode table: resolves commands, opcodes, arguments, locations
/// and labels, then writes the bytes.
/// </summary>
public sealed class Assembler(IEnumerable<OpcodeDefinition> opcodeDefinitions)
{
    private static readonly CompositeListener<Context, OakAsmNode> Writer = CompositeListener<Context, OakAsmNode>.Build()
        .With(new ByteLiteralListener())
        .With(new ByteReferenceListener())
        .With(new EndListener())
        .With(new OffsetLiteralListener())
        .With(new OffsetReferenceListener())
        .With(new OpcodeListener())
        .With(new OrgListener())
        .With(new PortListener())
        .With(new StringLiteralListener())
        .With(new ValueAtListener())
        .With(new WordLiteralListener())
        .With(new WordReferenceListener())
        .ToListener();

    private readonly OpcodeNameLookup lookup = new(opcodeDefinitions);

    /// <summary>
    /// Errors stay on their nodes and are gathered after each pass, as a later pass may replace a
    /// node. Locations are only assigned once the passes before are free of errors (an unresolved
    /// opcode has no length). When there are any errors, no bytes are written.
    /// </summary>
    public Output Assemble(Source source)
    {
        var opcodeResolver = new OpcodeResolver(lookup);
        // The replacers need resolved opcodes; ports come after identifiers and numbers, which
        // they may hold; the validator comes after the identifiers have become registers.
        PipelineStage<AssembleContext, OakAsmNode>[] passes =
        [
            new CommandResolver(DirectiveResolver.Instance, opcodeResolver),
            opcodeResolver,
            new IdentifierReplacer(),
            new NumberLiteralReplacer(),
            new PortReplacer(),
            new MissingZeroOffsetResolver(),
            new LocationResolver(),
            new ReferenceResolver(),
            new IdentifierValidator()
        ];

        var context = new AssembleContext(source, default);
        var errors = new List<(OakAsmNode Node, Message Error)>();
        var gathered = new HashSet<Message>();
        foreach (var pass in passes)
        {
            if (pass is LocationResolver && errors.Count > 0)
            {
                break;
            }

            pass.Run(context, source);
            foreach (var node in source.Descendents.Prepend(source))
            {
                errors.AddRange(node.Errors.Where(gathered.Add).Select(error => (node, error)));
            }
        }

        if (errors.Count > 0)
        {
            return new Output([], null, errors);
        }

        var output = new Context();
        Writer.Listen(output, source);
        return new Output(output.Regions, output.EntryPoint, errors);
    }
}
