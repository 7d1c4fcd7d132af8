/*
 * Exposes the role store as a resource service by binding each supported operation property to an
 * object built over the role store. The access control list is the exception and is built over the
 * security service. These properties are assigned once in the constructor and can be replaced
 * later through their setters. The remaining operation properties throw NotSupportedException on
 * both get and set, so a caller that reads one gets an exception instead of null. Disposal only
 * records a flag and releases nothing.
 */
using Obroren.Base.Interfaces;
using System;

namespace Obroren.PrincipalService
{
    public class RoleStoreService : IDCServices, IDisposable
    {
        /// <summary>
        /// Every assigned operation except the ACL reader and the ETag operation gets the same
        /// roleStore instance, so they all read and change one shared store. The ETag operation
        /// takes no dependencies.
        /// </summary>
        public RoleStoreService(IRoleStore roleStore, ISecurity securityService)
        {
            PutNewOperation = new RoleMemberAddOperation(roleStore);
            GetResourceOperation = new RoleGetOperation(roleStore);
            ResourceExistsOperation = new RoleExistsOpration(roleStore);
            GetSubResourcesOperation = new GetRolesOperation(roleStore);
            DeleteOperation = new RoleDeleteOperation(roleStore);
            GetMetaDataCollectionOperation = new RoleGetMetaData(roleStore);
            GetDescriptionOperation = new RoleGetDescription(roleStore);
            GetOwnerOperation = new RoleGetOwner(roleStore);
            GetLockInfoOperation = new RoleGetLockInfo(roleStore);
            // Access control is read from the security service rather than from the role store.
            ReadAccessControlList = new RoleGetAccessControlList(securityService);
            CreateCollectionOperation = new RoleCreateOperation(roleStore);
            GetETag = new GetRoleETagOperation();

            // SecurityService is get-only and set once here, unlike the operation properties.
            SecurityService = securityService;
        }

        public ISecurity SecurityService { get; }
        public IPutNewOperation PutNewOperation { get; set; }
        public IGetResourceOperation GetResourceOperation { get; set; }
        public IResourceExistsOperation ResourceExistsOperation { get; set; }
        public IGetSubResourcesOperation GetSubResourcesOperation { get; set; }
        public IDeleteOperation DeleteOperation { get; set; }
        public IGetMetaDataCollectionOperation GetMetaDataCollectionOperation { get; set; }
        public IGetDescriptionOperation GetDescriptionOperation { get; set; }
        public IGetOwnerOperation GetOwnerOperation { get; set; }
        public IGetLockInfoOperation GetLockInfoOperation { get; set; }
        public IReadAccessControlList ReadAccessControlList { get; set; }
        public ICreateCollectionOperation CreateCollectionOperation { get; set; }
        public IGetETag GetETag { get; set; }

        /// <summary>
        /// This property and the ones below throw on write as well as on read, so even assigning an
        /// implementation to them fails.
        /// </summary>
        public ISetMetaOperation SetMetaOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IRemoveMetaOperation RemoveMetaOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ISearchOperation SearchOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IGetContentOperation GetContentOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ILockOperation LockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IUnlockOperation UnlockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ICheckOutOperation CheckOutOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ICheckInOperation CheckInOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IUnCheckOutOperation UncheckoutOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IGetVersionsOperation GetVersionsOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ICopyOperation CopyOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IMoveOperation MoveOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IRefreshLockOperation RefreshLockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ISetCreationDateOperation SetCreationDateOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ISetDescriptionOperation SetDescriptionOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ISetHiddenAttributeOperation SetHiddenAttributeOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ISetReadOnlyAttributeOperation SetReadOnlyAttributeOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public ISetOwnerOperation SetOwnerOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IWriteAccessControlList WriteAccessControlList { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IEnableVersionControlOperation EnableVersionControlOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IGetTitleOperation GetTitleOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IRestoreOperation RestoreOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public IPutVersionOperation PutVersionOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary>
        /// Set by the first Dispose call, so later calls find it true and do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Virtual so a derived class can release its own state. Here only the flag changes,
        /// whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Passes true to mark the call as coming from user code rather than from finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
