/*
 * Gives an abstract service base that implements IDCServices by exposing each document operation,
 * the security service and the activity listener as a settable property over a private nullable
 * field. Setup code or a subclass assigns the handlers it supports. Every getter is the same
 * null-coalescing check, so an unassigned slot becomes a NotImplementedException whose message is
 * built from the ClassNotImplemented resource and the interface name. The only other state is the
 * set of managed paths taken at construction. Slots are independent, and the one ordering rule is
 * that a slot must be assigned before it is read.
 */
using Obroren.Abstractions;
using Obroren.Base;

namespace Obroren.Base;

/// <summary>
/// Holds one handler per document operation, each assigned after construction. Reading a handler
/// that was never set, or was set to null, throws NotImplementedException naming the missing
/// interface, so a gap shows up on first use and not at startup.
/// </summary>
public abstract class OperationService: IDCServices
{
    /// <summary>
    /// Each nullable field backs exactly one public property, and null is the unassigned state.
    /// Only the matching setter writes a field, so nothing else in this class changes a handler
    /// once it is set.
    /// </summary>
    private ILockOperation? _lockOperation;
    private IUnlockOperation? _unlockOperation;
    private ICheckOutOperation? _checkOutOperation;
    private ICheckInOperation? _checkInOperation;
    private IUnCheckOutOperation? _uncheckoutOperation;
    private IGetVersionsOperation? _getVersionsOperation;
    private IGetContentOperation? _getContentOperation;
    private ICopyOperation? _copyOperation;
    private IMoveOperation? _moveOperation;
    private ICreateCollectionOperation? _createCollectionOperation;
    private IDeleteOperation? _deleteOperation;
    private IPutNewOperation? _putNewOperation;
    private IRefreshLockOperation? _refreshLockOperation;
    private IGetLockInfoOperation? _getLockInfoOperation;
    private IMetaDataOperations? _metaDataOperations;
    private ISetCreationDateOperation? _setCreationDateOperation;
    private ISetDescriptionOperation? _setDescriptionOperation;
    private ISetHiddenAttributeOperation? _setHiddenAttributeOperation;
    private ISetReadOnlyAttributeOperation? _setReadOnlyAttributeOperation;
    private IGetSubResourcesOperation? _getSubResourcesOperation;
    private IResourceExistsOperation? _resourceExistsOperation;
    private IReadAccessControlList? _readAccessControlList;
    private IWriteAccessControlList? _writeAccessControlList;
    private IGetResourceOperation? _getResourceOperation;
    private IEnableVersionControlOperation? _enableVersionControlOperation;
    private IGetDescriptionOperation? _getDescriptionOperation;
    private ISetOwnerOperation? _setOwnerOperation;
    private IGetOwnerOperation? _getOwnerOperation;
    private IGetTitleOperation? _getTitleOperation;
    private ISearchOperation? _searchOperation;
    private IRestoreOperation? _restoreOperation;
    private IPutVersionOperation? _putVersionOperation;
    /// <summary>
    /// The security service and activity listener get no special treatment beside the operation
    /// handlers. No default is created for either, so both start null like every other slot.
    /// </summary>
    private ISecurity? _securityService;
    private IActivityListener? _activityListener;
    private ICutOffOperations? _cutOffOperations;
    private IGetResourceInfoOperation? _getResourceInfoOperation;
    /// <summary>
    /// Readonly fixes the set object but not its contents. The constructor fills it once, and a
    /// null argument makes the HashSet constructor throw ArgumentNullException, so the field is
    /// never null after construction.
    /// </summary>
    private readonly HashSet<string> _managedPath;
    /// <summary>
    /// The given paths are copied into a new set, so later changes to the caller's collection have
    /// no effect here. Duplicates collapse to one entry.
    /// </summary>
    public OperationService(IEnumerable<string> managedPath)
    {
        // The set uses the default string comparer, so paths that differ only in case are kept as
        // separate entries.
        _managedPath = new HashSet<string>(managedPath);
    }

    /// <summary>
    /// Returns the live set, not a copy, so callers can add or remove paths. Derived servers may
    /// override this to supply their own paths.
    /// </summary>
    public virtual HashSet<string> ManagedPaths => _managedPath;

    /// <summary>
    /// The getter never returns null: it yields the assigned handler or throws. Setting a handler
    /// again replaces the previous one.
    /// </summary>
    public ILockOperation LockOperation
    {
        // The message comes from the ClassNotImplemented resource, formatted with the interface
        // name as its single argument.
        get => _lockOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ILockOperation)));
        // No validation runs here. The value is stored as is and read back directly by the getter,
        // with no caching or wrapping in between.
        set => _lockOperation = value;
    }

    /// <summary>
    /// Slots do not depend on each other. With LockOperation assigned and UnlockOperation not,
    /// reading LockOperation succeeds while reading UnlockOperation throws.
    /// </summary>
    public IUnlockOperation UnlockOperation
    {
        // nameof gives the bare interface name, so the message here is the ClassNotImplemented
        // text formatted with "IUnlockOperation", without the namespace.
        get => _unlockOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IUnlockOperation)));
        set => _unlockOperation = value;
    }

    /// <summary>
    /// An object that implements both ICheckOutOperation and ICheckInOperation fills only the slot
    /// it is assigned to. It must be assigned to CheckOutOperation and CheckInOperation separately
    /// for both reads to succeed.
    /// </summary>
    public ICheckOutOperation CheckOutOperation
    {
        get => _checkOutOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ICheckOutOperation)));
        set => _checkOutOperation = value;
    }

    public ICheckInOperation CheckInOperation
    {
        get => _checkInOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ICheckInOperation)));
        set => _checkInOperation = value;
    }

    /// <summary>
    /// The property is named UncheckoutOperation, but the exception message names
    /// IUnCheckOutOperation, because nameof is applied to the interface type rather than to the
    /// property.
    /// </summary>
    public IUnCheckOutOperation UncheckoutOperation
    {
        get => _uncheckoutOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IUnCheckOutOperation)));
        set => _uncheckoutOperation = value;
    }

    public IGetVersionsOperation GetVersionsOperation
    {
        get => _getVersionsOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetVersionsOperation)));
        set => _getVersionsOperation = value;
    }

    public IGetContentOperation GetContentOperation
    {
        get => _getContentOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetContentOperation)));
        set => _getContentOperation = value;
    }

    /// <summary>
    /// Copy and Move are separate slots, so a service can support copying while a read of
    /// MoveOperation still reaches the throwing getter.
    /// </summary>
    public ICopyOperation CopyOperation
    {
        get => _copyOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ICopyOperation)));
        set => _copyOperation = value;
    }

    public IMoveOperation MoveOperation
    {
        get => _moveOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IMoveOperation)));
        set => _moveOperation = value;
    }

    public ICreateCollectionOperation CreateCollectionOperation
    {
        get => _createCollectionOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ICreateCollectionOperation)));
        set => _createCollectionOperation = value;
    }

    public IDeleteOperation DeleteOperation
    {
        get => _deleteOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IDeleteOperation)));
        set => _deleteOperation = value;
    }

    /// <summary>
    /// PutNewOperation and PutVersionOperation are distinct slots, so assigning a handler for new
    /// content does not make PutVersionOperation readable.
    /// </summary>
    public IPutNewOperation PutNewOperation
    {
        get => _putNewOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IPutNewOperation)));
        set => _putNewOperation = value;
    }

    /// <summary>
    /// RefreshLockOperation and GetLockInfoOperation are separate from LockOperation. A lock
    /// handler assigned alone leaves both of them throwing.
    /// </summary>
    public IRefreshLockOperation RefreshLockOperation
    {
        get => _refreshLockOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IRefreshLockOperation)));
        set => _refreshLockOperation = value;
    }

    public IGetLockInfoOperation GetLockInfoOperation
    {
        get => _getLockInfoOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetLockInfoOperation)));
        set => _getLockInfoOperation = value;
    }

    /// <summary>
    /// Each attribute setter has its own slot. Of the four set-attribute slots here, only
    /// SetDescriptionOperation has a matching getter slot in this class, GetDescriptionOperation.
    /// </summary>
    public ISetCreationDateOperation SetCreationDateOperation
    {
        get => _setCreationDateOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ISetCreationDateOperation)));
        set => _setCreationDateOperation = value;
    }
    
    public ISetDescriptionOperation SetDescriptionOperation
    {
        get => _setDescriptionOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ISetDescriptionOperation)));
        set => _setDescriptionOperation = value;
    }

    public ISetHiddenAttributeOperation SetHiddenAttributeOperation
    {
        get => _setHiddenAttributeOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ISetHiddenAttributeOperation)));
        set => _setHiddenAttributeOperation = value;
    }

    public ISetReadOnlyAttributeOperation SetReadOnlyAttributeOperation
    {
        get => _setReadOnlyAttributeOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ISetReadOnlyAttributeOperation)));
        set => _setReadOnlyAttributeOperation = value;
    }

    /// <summary>
    /// Follows the same unset-means-throw rule as the single-operation handlers, even though this
    /// interface groups several metadata operations.
    /// </summary>
    public IMetaDataOperations  MetaDataOperations
    {
        get => _metaDataOperations ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IMetaDataOperations)));
        set => _metaDataOperations = value;
    }
    
    /// <summary>
    /// The backing fields are private, so neither callers nor derived classes can test whether a
    /// slot is filled. The only way is to read the property and catch NotImplementedException.
    /// </summary>
    public IGetSubResourcesOperation GetSubResourcesOperation
    {
        get => _getSubResourcesOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetSubResourcesOperation)));
        set => _getSubResourcesOperation = value;
    }

    /// <summary>
    /// ResourceExistsOperation follows the same rule. Reading it on a service where it was never
    /// assigned throws rather than yielding a handler that could answer no.
    /// </summary>
    public IResourceExistsOperation ResourceExistsOperation
    {
        get => _resourceExistsOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IResourceExistsOperation)));
        set => _resourceExistsOperation = value;
    }

    /// <summary>
    /// Reading and writing access lists are separate handlers, so a server can allow reading access
    /// lists without supporting changes to them.
    /// </summary>
    public IReadAccessControlList ReadAccessControlList
    {
        get => _readAccessControlList ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IReadAccessControlList)));
        set => _readAccessControlList = value;
    }

    /// <summary>
    /// For example, assigning only ReadAccessControlList lets that property be read, while the
    /// first read of WriteAccessControlList throws with "IWriteAccessControlList" in the message.
    /// </summary>
    public IWriteAccessControlList WriteAccessControlList
    {
        get => _writeAccessControlList ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IWriteAccessControlList)));
        set => _writeAccessControlList = value;
    }

    /// <summary>
    /// GetResourceOperation and GetResourceInfoOperation, near the end of the class, are two slots,
    /// and filling one does not fill the other.
    /// </summary>
    public IGetResourceOperation GetResourceOperation
    {
        get => _getResourceOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetResourceOperation)));
        set => _getResourceOperation = value;
    }

    /// <summary>
    /// Enabling version control is its own slot, separate from GetVersionsOperation,
    /// RestoreOperation and PutVersionOperation. Each of these must be assigned on its own.
    /// </summary>
    public IEnableVersionControlOperation EnableVersionControlOperation
    {
        get => _enableVersionControlOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IEnableVersionControlOperation)));
        set => _enableVersionControlOperation = value;
    }

    public IGetDescriptionOperation GetDescriptionOperation
    {
        get => _getDescriptionOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetDescriptionOperation)));
        set => _getDescriptionOperation = value;
    }
    /// <summary>
    /// Owner writes and reads are split the same way as the description: SetOwnerOperation and
    /// GetOwnerOperation are independent, and either can be left unassigned.
    /// </summary>
    public ISetOwnerOperation SetOwnerOperation
    {
        get => _setOwnerOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ISetOwnerOperation)));
        set => _setOwnerOperation = value;
    }
    
    public IGetOwnerOperation GetOwnerOperation
    {
        get => _getOwnerOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetOwnerOperation)));
        set => _getOwnerOperation = value;
    }
    
    /// <summary>
    /// Among this class's slots only reading a title appears, because there is no set-title slot
    /// here.
    /// </summary>
    public IGetTitleOperation GetTitleOperation
    {
        get => _getTitleOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetTitleOperation)));
        set => _getTitleOperation = value;
    }
    

    /// <summary>
    /// The field is checked on every read and nothing caches a failed lookup. Assigning the handler
    /// after a read has thrown makes the next read succeed.
    /// </summary>
    public ISearchOperation SearchOperation
    {
        get => _searchOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ISearchOperation)));
        set => _searchOperation = value;
    }


    public IRestoreOperation RestoreOperation
    {
        get => _restoreOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IRestoreOperation)));
        set => _restoreOperation = value;
    }

    public IPutVersionOperation PutVersionOperation
    {
        get => _putVersionOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IPutVersionOperation)));
        set => _putVersionOperation = value;
    }

    /// <summary>
    /// Security is resolved the same way as the handlers. Any code that checks permissions through
    /// this property fails with NotImplementedException until a security service is assigned.
    /// </summary>
    public ISecurity SecurityService
    {
        get => _securityService ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ISecurity))) ;
        // Each read returns the current field value, so replacing the security service affects
        // every later read of SecurityService. A reference obtained earlier is not updated.
        set => _securityService = value;
    }

    /// <summary>
    /// Reading this also throws when unset, so an activity listener must be assigned before
    /// anything reads this property, even if the listener does nothing.
    /// </summary>
    public IActivityListener ActivityListener
    {
        get => _activityListener ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IActivityListener))) ;
        set => _activityListener = value;
    }

    /// <summary>
    /// A single object fills this slot. Whatever ICutOffOperations exposes therefore becomes
    /// reachable, or throws on the property read, as one unit.
    /// </summary>
    public ICutOffOperations CutOffOperations
    {
        get => _cutOffOperations ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(ICutOffOperations)));
        set => _cutOffOperations = value;
    }

    /// <summary>
    /// Reading this unassigned throws with "IGetResourceInfoOperation" in the message, the same way
    /// the other getters name their own interface.
    /// </summary>
    public IGetResourceInfoOperation GetResourceInfoOperation
    {
        get => _getResourceInfoOperation ?? throw new NotImplementedException(string.Format(Properties.Resources.ClassNotImplemented, nameof(IGetResourceInfoOperation)));
        set => _getResourceInfoOperation = value;
    }
}
