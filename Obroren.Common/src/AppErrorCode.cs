namespace Obroren.Common;

/// <summary>
/// Codes are grouped by range: 1000s for internal and IO failures, 11xx for resource and lock
/// rules, 40001-40002 for logon, 404xx for missing items, 204xx for existing
/// items, and 430xx for source and target rules. NoSubStatus is 0, so it is the
/// value whenever no code was set. Names that mean the same share one value.
/// </summary>
public enum AppErrorCode
{
    NoSubStatus,
    None = NoSubStatus,
    NoError = NoSubStatus,
    Unknown = NoSubStatus,
    
    IOError = 1007,
    IOException = IOError,

    /// <summary>
    /// Error Description: The resource type is not supported.
    /// Error Message: Requested Operation Not Supported On This Resource
    /// </summary>
    ResourceTypeNotSupported = 1100,
    OperationNotSupportedByResource = ResourceTypeNotSupported,

    /// <summary>
    /// Error Description: There is no lock tokens given by the user.  
    ///  Error Message: The resource must be locked before the operation is completed.
    /// </summary>
    ResourceNotLocked = 1120,
    ResourceIsNotLocked = ResourceNotLocked,

    /// <summary>
    /// Error Description: Lock Token does not belong to the lock owned by 'someOneElse'
    ///  Error Message: The specified file is already locked by someone else.
    /// </summary>
    LockedBySomeoneElse = 1122,
    ResourceLockedBySomeoneElse = LockedBySomeoneElse,
    ResourceIsLockedBySomeoneElse = LockedBySomeoneElse,
    ResourceLockedByOther = LockedBySomeoneElse,

    /// <summary>
    /// Error Description:  There is already another lock on some of the ancestor collections such that the wanted operation will conflict at this level. Therefore, this item or one of the items in the subtree cannot be locked.
    ///  Error Message: The specified file is already locked. 
    /// </summary>
    ResourceAlreadyLocked = 1123,

    /// <summary>
    /// Error Description:  The lock token required for editing or modification of document is not found in request or does not match with requested associated lock 
    /// Error Message: The lock token supplied in the request does not match with the lock associated with the document. Please try to obtain a valid lock token at first and then send the request.
    /// </summary>
    LockTokenNotMatched = 1124,
    LockTokenNotmatched = LockTokenNotMatched,

    /// <summary>
    /// Error Description:   Applied to commit an operation to a document resource when lock is applied to its parent collection. The lock condition should be satisfied before requested operation could be completed
    ///  Error Message: One of the parent collections is locked. Unlock the parent before modifying the resource.
    /// </summary>
    ParentLevelLockApplied = 1125,

    InvalidResourceName = 1127,

    SameSourceAndDestination = 43001,
    RootFolderCannotbeDeleted = 43002,

    LogonDenied = 40001,
    InvalidLogon = LogonDenied,
    AuthenticationRequired = 40002,

    ParentResourceNotFound = 40403,
    RolesStore_UpdateAsync_RoleNotFound = 40405,

    ResourceAlreadyExist = 20401,
    RolesStore_AddRoleAsync_RoleAlreadyExists = 20403,
    RolesStore_UpdateAsync_RoleAlreadyExists = RolesStore_AddRoleAsync_RoleAlreadyExists,

    // Codes from 2000 on are used by the library, storage and API layers.
    General = 2000,
    UnknownError,
    InternalServerError,
    ServerOperationFailure,
    ProcessCancelled,
    CannotProcess,
    ActionCantPerform,
    CustomCommand,
    Missing_Something,
    NotSupported,
    FeatureNotSupported = 2011,
    AccessDeniedError,
    SystemUnauthorized,
    AdministrativeFunctionWarning,
    CannotExecuteThisFunctionOnBuiltInPrincipals,
    ReservedUserIdViolation,
    UserNameCannotbeBlank,
    PasswordCannotbeBlank,
    PasswordResetForbidden,
    ChildDocumentCannotBeCreatedInSomeRepository,
    CutOffCannotBeRemovedAppliedFromUpperLevel,
    CutoffApplied,
    LockedResourcesCannotBeCutOff,
    DestinationFileTypeConflict,
    DirectoryAlreadyExists,
    DirectoryCannotBeCreated,
    DocumentNotFound,
    FileNameContainsInvalidCharacter,
    InvalidCollectionName,
    MoveNotAllowed,
    MultipleResourceDuplicatesExists,
    ResourceNotFoundInFileSystem,
    OperationNotAllowedOnTarget,
    ParentLevelLockAppliedRefreshLockOperationFailed,
    ResourceCannotBeLocked,
    ResourceIsLockedForEditing,
    ResourceMustBeLockedInSourceRepository,
    ResourceForCopySourceNotFound,
    ResourceForCopyTargetNotFound,
    TargetPathAlreadyExists,
    UserHasNoRightForCopyOnSource,
    UserHasNoRightForCopyOnTarget,
    UserHasNoRightForCreateCollection
}
