namespace TordeBex.Ast;

/// <summary>
/// A message about a node, such as an error found while processing it.
/// </summary>
public sealed class Message
{
    private Message(string text)
    {
        Text = text;
    }

    public string Text { get; }

    public static Message Error(string text) => new(text);
}
