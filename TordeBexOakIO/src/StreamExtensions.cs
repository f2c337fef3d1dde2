namespace TordeBex.OakIO;

public static class StreamExtensions
{
    /// <summary>
    /// Reads exactly <paramref name="count"/> bytes; a stream that ends first throws
    /// <see cref="EndOfStreamException"/>.
    /// </summary>
    public static byte[] ReadExactly(this Stream stream, int count)
    {
        byte[] data = new byte[count];
        stream.ReadExactly(data);
        return data;
    }
}
