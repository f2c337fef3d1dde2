using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakAsm.Ast.Resolution.Opcodes;

/// <summary>
/// Defines the structure and behaviour of a Z80 opcode, including its instruction templates, parameters, alternatives, and execution timing information.
/// </summary>
/// <remarks>An OpcodeDefinition represents the complete definition of a single Z80 opcode, encompassing its name, encoding, parameter layout, and timing characteristics. For opcodes with variable timing, such as conditional operations, both T-state values and alternative definitions are provided to represent the different execution paths. The class also offers utility methods for working with opcode structure, such as finding parameters and checking for parameter matches.</remarks>
public sealed class OpcodeDefinition
{
    /// <summary>
    /// The sentinel has an empty template and no parameters; its key is the highest ushort value.
    /// </summary>
    public static readonly OpcodeDefinition Unknown = new("UNKNOWN",
                                                            ushort.MaxValue,
                                                            [],
                                                            [],
                                                            tStates1: 0,
                                                            null,
                                                            []);

    private readonly Parameter[] parameters;

    internal OpcodeDefinition(string name,
                              ushort key,
                              IReadOnlyList<byte?> instructionTemplate,
                              IReadOnlyList<OpcodeDefinition> alternatives,
                              byte tStates1,
                              byte? tStates2,
                              Parameter[] parameters)
    {
        // No instruction template may be longer than four bytes.
        if (instructionTemplate.Count > 4)
        {
            throw new NotSupportedException($"Opcodes with {instructionTemplate.Count} instructions are not supported.");
        }

        Name = name;
        Key = key;
        InstructionTemplate = instructionTemplate;
        // Length is taken from the template count, which the check above keeps at 4 or less, so
        // the byte cast cannot overflow.
        Length = (byte)InstructionTemplate.Count;
        Alternatives = alternatives;
        TStates1 = tStates1;
        TStates2 = tStates2;
        this.parameters = parameters;

        var firstTemplateParameter = parameters.FirstOrDefault(p => p.TemplateOffset.HasValue);
        // The prefix ends where the first parameter begins in the template. For a template of four
        // bytes whose first parameter starts at offset 2, the prefix length is 2. With no template
        // parameters the whole template is the prefix.
        PrefixLength = firstTemplateParameter is null ? Length : (byte)firstTemplateParameter.TemplateOffset!.Value;
    }

    /// <summary>
    /// Gets the name of the opcode.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the unique key value associated with this opcode.
    /// </summary>
    public ushort Key { get; }

    /// <summary>
    /// Gets the sequence of instructions that define the operation performed by this opcode.
    /// </summary>
    public IReadOnlyList<byte?> InstructionTemplate { get; }

    /// <summary>
    /// Gets the collection of alternative opcode definitions that provide different variations or behaviors.
    /// </summary>
    public IReadOnlyList<OpcodeDefinition> Alternatives { get; }

    /// <summary>
    /// Gets the first set of T-state values associated with this instance.
    /// </summary>
    public byte TStates1 { get; }

    /// <summary>
    /// Gets the second set of T-state values, if available.
    /// </summary>
    public byte? TStates2 { get; }

    /// <summary>
    /// Gets the list of parameters for this operation.
    /// </summary>
    public IReadOnlyList<Parameter> Parameters => parameters;

    /// <summary>
    /// Gets the parameter at the specified index without performing bounds checking.
    /// </summary>
    /// <param name="index">The zero-based position of the parameter to retrieve. Must be within the range of valid parameter indices. No validation is performed; providing an invalid index may result in undefined behavior.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Parameter UnsafeGetParameter(int index) => Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(parameters), index);

    /// <summary>
    /// Gets the length of the instruction template.
    /// </summary>
    public byte Length { get; }

    /// <summary>
    /// Gets the length of the leading portion of the instruction template used for prefix matching.
    /// </summary>
    public byte PrefixLength { get; }

    internal bool ParametersAreTrailing
    {
        get
        {
            var lastTemplateParameter = Parameters.Where(p => p.TemplateOffset.HasValue)
                                                  .MaxBy(p => p.TemplateOffset!.Value);
            // True when the parameter that starts last ends exactly at the end of the template,
            // and also when no parameter is in the template. A one-byte parameter at offset 3 of a
            // four-byte template gives 3 + 1 = 4, so this is true.
            return lastTemplateParameter is null ? true : lastTemplateParameter.TemplateOffset!.Value + lastTemplateParameter.Length == Length;
        }
    }

    /// <summary>
    /// Gets a collection containing this definition and all alternative definitions.
    /// </summary>
    public IEnumerable<OpcodeDefinition> DefinitionAndAlternatives
    {
        get
        {
            // The main definition always comes first, ahead of its alternatives.
            yield return this;
            foreach (var alternative in Alternatives)
            {
                yield return alternative;
            }
        }
    }

    /// <summary>
    /// Determines whether the specified opcode matches the expected number and type of parameters for this operation.
    /// </summary>
    /// <param name="opcode">The opcode to check for a match.</param>
    /// <returns>true if the opcode has the same number of parameters as expected and each parameter matches its corresponding
    /// type; otherwise, false.</returns>
    public bool IsMatch(Opcode opcode) => 
        Parameters.Count == opcode.Children.Count &&
        !Parameters.Where((parameter, index) => !parameter.IsMatch(opcode.Children[index])).Any();

    /// <summary>
    /// Returns a string that represents the current object, including its name and parameters.
    /// </summary>
    /// <returns>A string containing the name of the object followed by its parameters, separated by commas. If there are no parameters, only the name is returned.</returns>
    public override string ToString()
    {
        var parameterList = Parameters.Any() ? $" {string.Join(",", Parameters)}" : "";
        return $"{Name}{parameterList}";
    }
}
