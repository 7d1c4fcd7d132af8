namespace Obroren.PrincipalService.Abstractions;

using System.Collections.Generic;
using Obroren.Types;

public static class Constants
{
    /// <summary>
    /// Holds the four ids from BuiltInUser. This is a plain static field, so any code can change
    /// the shared list.
    /// </summary>
    public static List<UserId> UnAuthenticableUsers = new() 
    { 
        BuiltInUser.Guest, 
        BuiltInUser.All, 
        BuiltInUser.Owner, 
        BuiltInUser.Auhenticated
    };
    
    /// <summary>
    /// These ids equal the matching PrincipalNames strings and the last segment of the PrincipalURI
    /// paths. Change all three together.
    /// </summary>
    public static class BuiltInUser
    {
        public static UserId Guest = new UserId("guest");
        public static UserId All = new UserId("all");
        public static UserId Owner = new UserId("owner");
        public static UserId Auhenticated = new UserId("authenticated");
    }

    /// <summary>
    /// Codes are grouped by range: 1000s for internal and IO failures, 11xx for resource, lock and
    /// permission rules, 40001-40002 for logon, 404xx for missing items, 204xx for existing or
    /// uncreatable items, and 430xx for source and target rules. NoSubStatus is 0, so it is the
    /// value whenever no code was set.
    /// </summary>
    public enum AppErrorCode
    {
        NoSubStatus,
        
        TemporaryFileCannotbeFound = 1000,
        CreationDateCannotbeSet = 1001,
        AttributeCannotbeSet = 1002,
        EmailCannotbeSentviaSMTP = 1003,
        InternalUnauthorizedAccessException = 1004,
        PathTooLongException = 1005,
        InternalDirectoryNotFoundException = 1006,
        IOError = 1007,

        /// <summary>
        /// Error Description: The resource type is not supported.
        /// Error Message: Requested Operation Not Supported On This Resource
        /// </summary>
        OperationNotSupportedOnResourceType = 1100,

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

        /// <summary>
        /// Error Description:  There is already another lock on some of the ancestor collections such that the wanted operation will conflict at this level. Therefore, this item or one of the items in the subtree cannot be locked.
        ///  Error Message: The specified file is already locked. 
        /// </summary>
        Locked = 1123,

        /// <summary>
        /// Error Description:  The lock token required for editing or modification of document is not found in request or does not match with requested associated lock 
        /// Error Message: The lock token supplied in the request does not match with the lock associated with the document. Please try to obtain a valid lock token at first and then send the request.
        /// </summary>
        LockTokenNotMatch = 1124,

        /// <summary>
        /// Error Description:   Applied to commit an operation to a document resource when lock is applied to its parent collection. The lock condition should be satisfied before requested operation could be completed
        ///  Error Message: One of the parent collections is locked. Unlock the parent before modifying the resource.
        /// </summary>
        ParentLevelLockApplied = 1125,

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
        RootFolderCannotbeDeleted = 43002,

        InvalidUserNameOrPassword = 40001,
        LogonRequired = 40002,

        SourceNotFound = 40401,
        TargetNotFound = 40402,
        ParentResourceNotFound = 40403,
        SchemaNotFound = 40404,
        RoleNotFound = 40405,
        UserNotFound = 40406,

        ResourceAlreadyExistsInThePath = 20401,
        OverwritingTargetResourceTypeDifferent = 20402,
        RoleAlreadyExist = 20403,
        ResourceCannotbeCreated = 20404
    }

    // http://msdn.microsoft.com/en-us/library/ewy2t5e0(v=vs.110).aspx
    public static class FormatPatterns
    {
        /// <summary>
        /// Uses a 24-hour clock and no offset, so values sort correctly as text.
        /// </summary>
        public const string SortableStdDatePattern = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Uses only hyphens as separators. "zz" appends a signed two-digit hour offset such as
        /// "+02".
        /// </summary>
        public const string UniversalDatePattern = "yyyy-MM-dd-HH-mm-sszz";
    }

    public static class NameSpacePrefix
    {
        public const string META_NS_PREFIX = "meta.";
    }

    /// <summary>
    /// Plain string forms of principal names. CurrentUser and Administrator have no BuiltInUser id.
    /// </summary>
    public static class PrincipalNames
    {
        public const string All = "all";
        public const string Owner = "owner";
        public const string AllAuthenticatedUsers = "authenticated";
        public const string Guest = "guest";
        public const string CurrentUser = "current";
        public const string Administrator = "administrator";
    }
    
    /// <summary>
    /// Each special URI is UsersRoot plus a PrincipalNames value, e.g. "/users/" + "guest" =
    /// "/users/guest". The roots end in '/' so a name can be appended directly.
    /// </summary>
    public static class PrincipalURI
    {
        public const string UsersRoot = "/users/";
        public const string RolesRoot = "/roles/";
        public const string All = "/users/all";
        public const string Owner = "/users/owner";
        public const string AllAuthenticatedUsers = "/users/authenticated";
        public const string Guest = "/users/guest";
        public const string CurrentUser = "/users/current";
    }
    
}
