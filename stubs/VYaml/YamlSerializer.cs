// Stand-in for the VYaml package (not served by the package registry): only the members the formatting
// configuration uses, handing the work to YamlDotNet. Keys and enum values are lower camel case, keys the type does
// not know are skipped, strings that would read back otherwise are quoted, an empty document reads as null and streams
// are left open, as the callers expect.
using System.Text;
using VYaml.Parser;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace VYaml.Serialization;

public class YamlSerializerException(string message, Exception innerException) : Exception(message, innerException);

public static class YamlSerializer
{
    private static readonly ISerializer Serializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .WithEnumNamingConvention(CamelCaseNamingConvention.Instance)
        .WithQuotingNecessaryStrings()
        .Build();

    private static readonly IDeserializer Deserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .WithEnumNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    public static string SerializeToString<T>(T value) => Serializer.Serialize(value, typeof(T));

    public static T Deserialize<T>(ReadOnlyMemory<byte> memory) => Deserialize<T>(Encoding.UTF8.GetString(memory.Span));

    public static async ValueTask<T> DeserializeAsync<T>(Stream stream)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        return Deserialize<T>(await reader.ReadToEndAsync());
    }

    private static T Deserialize<T>(string yaml)
    {
        try
        {
            return Deserializer.Deserialize<T>(yaml);
        }
        catch (SyntaxErrorException exception)
        {
            throw new YamlParserException(exception.Message, exception);
        }
        catch (YamlException exception)
        {
            throw new YamlSerializerException(exception.InnerException?.Message ?? exception.Message, exception);
        }
    }
}
