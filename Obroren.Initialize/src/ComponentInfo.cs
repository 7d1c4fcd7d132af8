/*
 * Holds one component entry from the release XML; every property defaults to an empty string
 * rather than null.
 */
using System;

namespace Obroren.Initialize;

[Serializable]
internal class ComponentInfo
{
    public string ComponentType { get; init; } = string.Empty;
    public string SubType { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
}
