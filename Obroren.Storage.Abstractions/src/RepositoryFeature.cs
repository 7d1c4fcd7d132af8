namespace Obroren.Storage.Abstractions;

// ReSharper disable InconsistentNaming
public enum RepositoryFeature
{
    /// <summary>
    /// None is the zero default and the rest number implicitly from 1, so inserting or reordering
    /// members shifts every later numeric value.
    /// </summary>
    None = 0,
    List,
    CreateDocument,
    ReadDocument,
    DeleteDocument,
    CopyDocument,
    MoveDocument,
    VersionControl,
    CreateFolder,
    DeleteFolder,
    MoveFolder,
    CopyFolder,
    Lock,
    UnLock,
    SetACL,
    ReadACL,
    SetOwner,
    ReadOwner,
    SetTitle,
    ReadTitle,
    SetMeta,
    ReadMetaData,
    RemoveMeta,
    SetCreationDate,
    ReadCreationDate,
    SetDescription,
    ReadDescription,
    SetHiddenAttribute,
    ReadHiddenAttribute,
    SetReadOnlyAttribute,
    ReadReadOnlyAttribute,
    Restore,
    // Appended after Restore: the numbers are the ids stored in repository feature lists.
    Workspace,
    ResourceExchange,
    CutOffPropertyGet,
    CutOffPropertySet,
    CutOffPropertyDelete,
}
// ReSharper restore InconsistentNaming
