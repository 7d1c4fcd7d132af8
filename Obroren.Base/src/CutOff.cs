using System.Text.Json;
using Obroren.Abstractions;
using Obroren.Functional;
using Obroren.Storage.Abstractions;
using Obroren.Types;

namespace Obroren.Base;

/// <summary>
/// Marks the operation classes of a repository service.
/// </summary>
public interface IObrorenOperation
{
}

/// <summary>
/// An audit record of one action by one user on one resource.
/// </summary>
public interface IOperationSummary
{
    DateTime ActionDate { get; }
    string ActionBy { get; }
    ResourcePath ResourcePath { get; }
    UserAction UserAction { get; }
    IOption<object> Details { get; }
}

/// <summary>
/// Reads resource infos: RunAsync checks the caller's rights, InternalRunAsync checks none.
/// </summary>
public interface IGetResourceInfoOperation
{
    Task<Result<IResourceInfo>> RunAsync(IUserInfo currentUser, ResourcePath resourcePath);
    Task<Result<IResourceInfo>> RunAsync(IUserInfo currentUser, EntryPath resourcePath);
    Task<Result<IResourceInfo>> RunAsync(IUserInfo currentUser, ContainerPath containerPath);
    Task<Result<IResourceInfo>> RunForDownloadInfoAsync(IUserInfo currentUser, EntryPath resourcePath);
    Task<Result<IResourceInfo>> InternalRunAsync(EntryPath resourcePath);
    Task<Result<IResourceInfo>> InternalRunAsync(ResourcePath resourcePath);
    Task<Result<IResourceInfo>> InternalRunAsync(ContainerPath containerPath);
}

/// <summary>
/// The cut-off date of a resource: stored on it or inherited from the nearest ancestor.
/// </summary>
public interface ICutOffOperations
{
    Task<CutOffProperty?> GetCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath);
    Task CheckForCutOffAsync(ResourcePath resourcePath, DateTime cutOffDate);
    Task<IResourceInfo> SetCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath, CutOffProperty cutOffProperty, CancellationToken cancellationToken);
    Task<IResourceInfo> RemoveCutOffAsync(IUserInfo currentUser, ResourcePath resourcePath, CancellationToken cancellationToken);
}

/// <summary>
/// A value stored as a resource property; ToString gives the stored text.
/// </summary>
public interface IResourceProperty
{
    string ToString();
}

/// <summary>
/// How a resource property is stored and guarded: its name, the action checked and the repository
/// feature required for reading, setting and removing it, and the message of a refusal.
/// </summary>
public interface IResourcePropertyDef
{
    Types.PropertyName Name { get; }
    UserAction RequiredPrivilegeForGet { get; }
    UserAction RequiredPrivilegeForSet { get; }
    UserAction RequiredPrivilegeForRemove { get; }
    RepositoryFeature RequiredRepositoryFeatureForGet { get; }
    RepositoryFeature RequiredRepositoryFeatureForSet { get; }
    RepositoryFeature RequiredRepositoryFeatureForRemove { get; }
    string ForbiddenMessageForGet { get; }
    string ForbiddenMessageForSet { get; }
    string ForbiddenMessageForRemove { get; }
}

/// <summary>
/// The cut-off date of a resource, who set it and when; stored as JSON.
/// </summary>
[Serializable]
public class CutOffProperty : IResourceProperty
{
    public DateTime CutOffDate { get; init; }
    public UserId SetBy { get; init; }
    public DateTime SetDate { get; init; }

    public CutOffProperty(DateTime cutOffDate, UserId setBy, DateTime setDate)
    {
        CutOffDate = cutOffDate;
        SetBy = setBy;
        SetDate = setDate;
    }

    public override string ToString() =>
        JsonSerializer.Serialize(new Stored(CutOffDate, (string)SetBy, SetDate));

    /// <summary>
    /// The property read back from its stored text; null when the text is empty or no cut-off.
    /// </summary>
    public static CutOffProperty? Deserilize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        try
        {
            var stored = JsonSerializer.Deserialize<Stored>(text);
            return stored is null ? null : new CutOffProperty(stored.CutOffDate, stored.SetBy ?? string.Empty, stored.SetDate);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private record Stored(DateTime CutOffDate, string? SetBy, DateTime SetDate);
}
