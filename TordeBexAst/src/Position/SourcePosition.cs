namespace TordeBex.Ast.Position;

/// <summary>
/// Where a node came from: a range of a file.
/// </summary>
public sealed record SourcePosition(BinaryFile File, int Offset, int Length);
