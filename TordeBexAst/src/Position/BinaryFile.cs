namespace TordeBex.Ast.Position;

/// <summary>
/// A named file of bytes that source positions can point into.
/// </summary>
public sealed class BinaryFile(string name, byte[] content)
{
    public string Name { get; } = name;

    public byte[] Content { get; } = content;
}
