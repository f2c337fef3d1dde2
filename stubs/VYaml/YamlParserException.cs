// Stand-in for the VYaml package (not served by the package registry): the parser's exception, thrown for text
// that is not YAML. The real work is done by YamlDotNet in YamlSerializer.cs.
namespace VYaml.Parser;

public class YamlParserException(string message, Exception innerException) : Exception(message, innerException);
