using Obroren.Common;
using LanguageExt.Common;

namespace Obroren.Base.Interfaces;

/// <summary>
/// Checks if can perform operation by validating the resource path
/// </summary>
public interface IOperationCondition
{
    /// <summary>
    /// Run the operation condition check before the given operation
    /// </summary>
    public Result<bool> Run(ResourcePath resourcePath);
}
