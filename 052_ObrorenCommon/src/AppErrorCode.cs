namespace Obroren.Common;

/// <summary>
/// Codes are grouped by range: 1000s for internal and IO failures, 11xx for resource, lock and
/// permission rules, 40001-40002 for logon, 404xx for missing items, 204xx for existing or
/// uncreatable items, and 430xx for source and target rules. NoSubStatus is 0, so it is the
/// value whenever no code was set. Names that mean the same share one value.
/// </summary>
public enum AppErrorCode
{
    NoSubStatus,
    None = NoSubStatus,
    NoError = NoSubStatus,
    Unknown = NoSubStatus,
    
    TemporaryFileCannotbeFound = 1000,
    CreationDateCannotbeSet = 1001,
    AttributeCannotbeSet = 1002,
    EmailCannotbeSentviaSMTP = 1003,
    InternalUnauthorizedAccessException = 1004,
    PathTooLongException = 1005,
    InternalDirectoryNotFoundException = 1006,
    IOError = 1007,
    IOException = IOError,

    /// <summary>
    /// Error Description: The resource type is not supported.
    /// Error Message: Requested Operation Not Supported On This Resource
    /// </summary>
    OperationNotSupportedOnResourceType = 1100,
    ResourceTypeNotSupported = OperationNotSupportedOnResourceType,
    OperationNotSupportedByResource = OperationNotSupportedOnResourceType,

    /// <summary>
    /// Error Description: A valid collection is expected.
    ///  Error Message: Operation is not supported for collections.
    /// </summary>
    OperationNotSupportedForCollection = 1101,

    /// <summary>
    /// Error Description: Target must be collection
    /// Error Message: The file cannot be found
    /// </summary>
    TargetMustbeCollection = 1102,

    /// <summary>
    /// Error Description: The parent of the underlying item is not a collection. 
    /// Error Message: The file cannot be found
    /// </summary>
    ParentMustbeCollection = 1113,

    /// <summary>
    /// Error Description:  An invalid input or operation on a collection is attempted, but operation is only able to work with documents.
    ///  Error Message: Target Must be document
    /// </summary>
    ResourceMustbeDocument = 1114,

    /// <summary>
    /// Error Description: There is no lock tokens given by the user.  
    ///  Error Message: The resource must be locked before the operation is completed.
    /// </summary>
    NotLocked = 1120,
    ResourceNotLocked = NotLocked,
    ResourceNotLockedError = NotLocked,
    ResourceIsNotLocked = NotLocked,

    /// <summary>
    /// Error Description: For commit operation at least CAS_WRITE lock is required. Versioning policy requires that resource must be checked-in before any write operation is done. 
    /// Error Message: The specified action requires that the item be checked-out first
    /// </summary>
    NotCheckedOut = 1121,

    /// <summary>
    /// Error Description: Lock Token does not belong to the lock owned by 'someOneElse'
    ///  Error Message: The specified file is already locked by someone else.
    /// </summary>
    LockedBySomeOneElse = 1122,
    LockedBySomeoneElse = LockedBySomeOneElse,
    ResourceLockedBySomeoneElse = LockedBySomeOneElse,
    ResourceIsLockedBySomeoneElse = LockedBySomeOneElse,
    ResourceLockedByOther = LockedBySomeOneElse,

    /// <summary>
    /// Error Description:  There is already another lock on some of the ancestor collections such that the wanted operation will conflict at this level. Therefore, this item or one of the items in the subtree cannot be locked.
    ///  Error Message: The specified file is already locked. 
    /// </summary>
    Locked = 1123,
    ResourceAlreadyLocked = Locked,
    ResourceIsAlreadyLocked = Locked,

    /// <summary>
    /// Error Description:  The lock token required for editing or modification of document is not found in request or does not match with requested associated lock 
    /// Error Message: The lock token supplied in the request does not match with the lock associated with the document. Please try to obtain a valid lock token at first and then send the request.
    /// </summary>
    LockTokenNotMatch = 1124,
    LockTokenNotMatched = LockTokenNotMatch,
    LockTokenNotmatched = LockTokenNotMatch,
    LockTokenMismatchError = LockTokenNotMatch,

    /// <summary>
    /// Error Description:   Applied to commit an operation to a document resource when lock is applied to its parent collection. The lock condition should be satisfied before requested operation could be completed
    ///  Error Message: One of the parent collections is locked. Unlock the parent before modifying the resource.
    /// </summary>
    ParentLevelLockApplied = 1125,
    ParentLevelLockedError = ParentLevelLockApplied,

    InvalidResourceName = 1127,

    PasswordPolicyFailure = 1128,

    FileResourceCannotBeEndedWithDirSeperators = 1129,

    PredefinedRolesCannotBeDeleted = 1130,

    AccessForbiddenForReadOnSource = 1131,

    AccessForbiddenForAddOnTarget = 1132,

    AuthorizedPersonellOnly = 1140,

    InvalidResetCode = 1141,

    AccessForbiddenOnSource = 1142,

    AdministratorPersonellOnly = 1143,

    SourceAndTargetAreSame = 43001,
    SameSourceAndDestination = SourceAndTargetAreSame,
    RootFolderCannotbeDeleted = 43002,

    InvalidUserNameOrPassword = 40001,
    LogonDenied = InvalidUserNameOrPassword,
    InvalidLogon = InvalidUserNameOrPassword,
    LogonRequired = 40002,
    AuthenticationRequired = LogonRequired,

    SourceNotFound = 40401,
    TargetNotFound = 40402,
    ParentResourceNotFound = 40403,
    SchemaNotFound = 40404,
    RoleNotFound = 40405,
    RolesStore_UpdateAsync_RoleNotFound = RoleNotFound,
    UserNotFound = 40406,

    ResourceAlreadyExistsInThePath = 20401,
    ResourceAlreadyExist = ResourceAlreadyExistsInThePath,
    OverwritingTargetResourceTypeDifferent = 20402,
    RoleAlreadyExist = 20403,
    RolesStore_AddRoleAsync_RoleAlreadyExists = RoleAlreadyExist,
    RolesStore_UpdateAsync_RoleAlreadyExists = RoleAlreadyExist,
    ResourceCannotbeCreated = 20404,

    // Codes from 2000 on are used by the library, storage and API layers.
    General = 2000,
    UnknownError,
    InternalServerError,
    ServerOperationFailure,
    ProcessCancelled,
    CannotProcess,
    ActionCantPerform,
    CustomCommand,
    DCN,
    Missing_Something,
    NotSupported,
    OperationNotSupported = NotSupported,
    FeatureNotSupported = 2011,
    AppCondition_NotSupported,
    AccessDeniedError,
    UnauthorizedException,
    SystemUnauthorized,
    AccessForbiddenForMoveError,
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
    DocumentSourceRequiredCredentials,
    FileNameContainsInvalidCharacter,
    FileSystem_Error,
    FileSystem_SetAttributeFailed,
    InvalidCollectionName,
    LockedResourceCannotbeCheckoutError,
    MoveNotAllowed,
    MultipleResourceDuplicatesExists,
    NotFound,
    Resource_NotFound,
    ResourceNotFoundInFileSystem,
    OperationNotAllowedOnTarget,
    ParentLevelLockAppliedRefreshLockOperationFailed,
    ResourceCannotBeLocked,
    ResourceIsLockedForEditing,
    SomeResourceIsLockedBySomeoneElse,
    ResourceMustBeLockedInSourceRepository,
    ResourceForCopySourceNotFound,
    ResourceForCopyTargetNotFound,
    ResourceTypeCannotbeDeleted,
    ResourceTypeDoesnotAcceptACL,
    ResourceTypeHasNoContent,
    RootForlderMoveError,
    TargetPathAlreadyExists,
    UserHasNoRightForCopyOnSource,
    UserHasNoRightForCopyOnTarget,
    UserHasNoRightForCreateCollection
}
