/*
 * One named property value of a resource, keyed by FullPath together with Name.
 */
namespace Obroren.Storage.Database;
public class ResourceProperty
{

    public string FullPath { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
