/*
 * Bundles the workspace operations into one disposable object. Each operation is a settable
 * property that holds an implementation of its own interface, so callers reach every action
 * through this aggregate and an implementation can be swapped by assigning a new one.
 * SecurityService is the only property without a setter, so it must come from the implementing
 * class itself.
 */
using System;
using Obroren.Base;

namespace Obroren.Base.Interfaces
{
    public interface IDCServices : IDisposable
    {
        /// <summary>
        /// Takes an existing IEntry and new bytes. PutNewOperation differs: it creates a named
        /// entry under a parent container.
        /// </summary>
        IPutVersionOperation PutVersionOperation { get; set; }

        ILockOperation LockOperation { get; set; }

        IUnlockOperation UnlockOperation { get; set; }

        ICheckOutOperation CheckOutOperation { get; set; }

        ICheckInOperation CheckInOperation { get; set; }

        /// <summary>
        /// The property is named Uncheckout while its interface is named IUnCheckOutOperation.
        /// </summary>
        IUnCheckOutOperation UncheckoutOperation { get; set; }

        IGetVersionsOperation GetVersionsOperation { get; set; }

        IGetContentOperation GetContentOperation { get; set; }

        ICopyOperation CopyOperation { get; set; }

        IMoveOperation MoveOperation { get; set; }

        ICreateCollectionOperation CreateCollectionOperation { get; set; }

        IDeleteOperation DeleteOperation { get; set; }

        IPutNewOperation PutNewOperation { get; set; }

        IRefreshLockOperation RefreshLockOperation { get; set; }

        IGetLockInfoOperation GetLockInfoOperation { get; set; }

        IGetMetaDataCollectionOperation GetMetaDataCollectionOperation { get; set; }

        ISetCreationDateOperation SetCreationDateOperation { get; set; }

        ISetDescriptionOperation SetDescriptionOperation { get; set; }

        ISetHiddenAttributeOperation SetHiddenAttributeOperation { get; set; }

        ISetReadOnlyAttributeOperation SetReadOnlyAttributeOperation { get; set; }

        ISetMetaOperation SetMetaOperation { get; set; }

        IRemoveMetaOperation RemoveMetaOperation { get; set; }

        ISetOwnerOperation SetOwnerOperation { get; set; }

        IGetSubResourcesOperation GetSubResourcesOperation { get; set; }

        IResourceExistsOperation ResourceExistsOperation { get; set; }

        /// <summary>
        /// ReadAccessControlList and WriteAccessControlList work with the same
        /// IAccessControlElement sequences for a ResourcePath.
        /// </summary>
        IReadAccessControlList ReadAccessControlList { get; set; }

        IWriteAccessControlList WriteAccessControlList { get; set; }

        IGetResourceOperation GetResourceOperation { get; set; }

        IEnableVersionControlOperation EnableVersionControlOperation { get; set; }

        IGetDescriptionOperation GetDescriptionOperation { get; set; }

        IGetOwnerOperation GetOwnerOperation { get; set; }

        IGetTitleOperation GetTitleOperation { get; set; }

        ISearchOperation SearchOperation { get; set; }

        IRestoreOperation RestoreOperation { get; set; }

        /// <summary>
        /// Its Run returns a header form and a content form of the ETag together.
        /// </summary>
        IGetETag GetETag { get; set; }

        ISecurity SecurityService { get; }
    }
}
