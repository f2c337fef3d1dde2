// Stand-in for the VYaml package (not served by the package registry): only the members the formatting
// configuration uses. The real work is done by YamlDotNet in YamlSerializer.cs.
namespace VYaml.Annotations;

public enum NamingConvention
{
    LowerCamelCase
}

/// <summary>
/// Marks a type read and written as YAML. The stand-in always uses lower camel case keys, the only convention the
/// project names.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum, Inherited = false)]
public sealed class YamlObjectAttribute(NamingConvention namingConvention = NamingConvention.LowerCamelCase) : Attribute
{
    public NamingConvention NamingConvention { get; } = namingConvention;
}
