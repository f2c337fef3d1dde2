/*
 * Rewrites numeric 16-bit literals in a parsed source tree into references to known labels. A
 * single-stage pipeline visits the nodes, and each WordLiteral whose value is a key in the label
 * map becomes a WordReference. That reference carries the label's name, the label itself and the
 * literal's source position. Literals with no matching label are returned unchanged.
 */
using TordeBex.Ast.Processing;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Directives;
using TordeBex.OakAsm.Ast.Literals;

namespace TordeBex.OakAsm.Disassembly;

internal sealed class LabelReplacer : Replacer<LabelReplacer.LabelReplacerContext, OakAsmNode>
{
    public sealed class LabelReplacerContext(IReadOnlyDictionary<ushort, Label> labels)
    {
        internal IReadOnlyDictionary<ushort, Label> Labels { get; } = labels;
    }
    
    private static readonly Pipeline<LabelReplacerContext, OakAsmNode> Pipeline = Pipeline<LabelReplacerContext, OakAsmNode>
        .Build(builder => builder.AddStage<LabelReplacer>());

    internal static void Replace(Source source, IReadOnlyDictionary<ushort, Label> labels)
    {
        // With no labels nothing can match, so the tree walk is skipped.
        if (labels.Count == 0)
        {
            return;
        }
        
        var context = new LabelReplacerContext(labels);
        Pipeline.Run(context, source);
    }

    protected override OakAsmNode Replace(LabelReplacerContext context, OakAsmNode node)
    {
        if (node is not WordLiteral word)
        {
            return node;
        }

        if (!context.Labels.TryGetValue(word.Value, out var label))
        {
            return word;
        }
        
        return new WordReference(label.Name)
        {
            SourcePosition = word.SourcePosition,
            Label = label
        };
    }
    
    /// <summary>
    /// Directive subtrees are not descended into, so word literals inside directives keep their
    /// numbers.
    /// </summary>
    public override bool ShouldProcessDescendents(LabelReplacerContext context, OakAsmNode node) => node is not Directive;
}
